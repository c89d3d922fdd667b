// ストアDBのログインとユーザーを作成します。
// {0}=DB名 {5}=ユーザー {6}=パスワード
CREATE LOGIN [{5}] WITH PASSWORD = N'{6}', DEFAULT_DATABASE = [{0}], CHECK_POLICY = OFF;
USE [{0}];
CREATE USER [{5}] FOR LOGIN [{5}];
ALTER ROLE [db_owner] ADD MEMBER [{5}];
GO
