// ストアDBを作成します。
// {0}=DB名 {1}=DBファイル {2}=DBサイズ(MB) {3}=ログファイル {4}=ログサイズ(MB)
CREATE DATABASE [{0}]
ON PRIMARY (NAME = N'{0}', FILENAME = N'{1}', SIZE = {2}MB)
LOG ON (NAME = N'{0}_log', FILENAME = N'{3}', SIZE = {4}MB);
GO
