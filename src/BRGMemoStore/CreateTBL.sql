// ストアDBのテーブルを作成します。
// {0}=DB名
USE [{0}];

// D00T ストアオーナー
CREATE TABLE [D00T] (
    [D00000] nvarchar(64) NOT NULL PRIMARY KEY,
    [D00011] nvarchar(64) NOT NULL,
    [D00012] nvarchar(64) NOT NULL,
    [D00021] nvarchar(64) NOT NULL,
    [D00022] nvarchar(64) NOT NULL,
    [D00101] nvarchar(max) NOT NULL,
    [D00901] nvarchar(17) NOT NULL,
    [D00902] nvarchar(17) NOT NULL,
    [D00903] int NOT NULL
);

// D01T INIストア
CREATE TABLE [D01T] (
    [D01000] nvarchar(64) NOT NULL PRIMARY KEY,
    [D01001] nvarchar(64) NOT NULL,
    [D01101] nvarchar(64) NOT NULL,
    [D01201] nvarchar(max) NOT NULL,
    [D01301] int NOT NULL,
    [D01302] nvarchar(64) NOT NULL,
    [D01901] nvarchar(17) NOT NULL,
    [D01902] nvarchar(17) NOT NULL,
    [D01903] int NOT NULL
);

// D02T INIデータ(D02101=世代CD、D02301=INIデータ、D02201=旧形式のINIデータ)
CREATE TABLE [D02T] (
    [D02000] nvarchar(64) NOT NULL PRIMARY KEY,
    [D02001] nvarchar(64) NOT NULL,
    [D02101] nvarchar(64) NOT NULL,
    [D02201] nvarchar(max) NOT NULL,
    [D02202] nvarchar(17) NOT NULL,
    [D02301] nvarchar(max) NULL,
    [D02901] nvarchar(17) NOT NULL,
    [D02902] nvarchar(17) NOT NULL,
    [D02903] int NOT NULL
);

// D11T メモストア
CREATE TABLE [D11T] (
    [D11000] nvarchar(64) NOT NULL PRIMARY KEY,
    [D11001] nvarchar(64) NOT NULL,
    [D11101] int NOT NULL,
    [D11201] nvarchar(17) NOT NULL,
    [D11301] nvarchar(max) NOT NULL,
    [D11901] nvarchar(17) NOT NULL,
    [D11902] nvarchar(17) NOT NULL,
    [D11903] int NOT NULL
);

// T01T カレンダー
CREATE TABLE [T01T] (
    [T01000] nvarchar(64) NOT NULL PRIMARY KEY,
    [T01001] nvarchar(64) NOT NULL,
    [T01002] nvarchar(max) NOT NULL,
    [T01100] nvarchar(64) NOT NULL,
    [T01901] nvarchar(17) NOT NULL,
    [T01902] nvarchar(17) NOT NULL,
    [T01903] int NOT NULL
);

// T02T 休日
CREATE TABLE [T02T] (
    [T02000] nvarchar(64) NOT NULL PRIMARY KEY,
    [T02002] nvarchar(64) NOT NULL,
    [T02003] nvarchar(6) NOT NULL,
    [T02004] nvarchar(max) NOT NULL,
    [T02901] nvarchar(17) NOT NULL,
    [T02902] nvarchar(17) NOT NULL,
    [T02903] int NOT NULL
);

// A01T Azure証明書
CREATE TABLE [A01T] (
    [A01000] nvarchar(64) NOT NULL PRIMARY KEY,
    [A01101] varbinary(max) NOT NULL,
    [A01102] varbinary(max) NOT NULL,
    [A01201] nvarchar(64) NOT NULL,
    [A01301] nvarchar(max) NOT NULL,
    [A01901] nvarchar(17) NOT NULL,
    [A01902] nvarchar(17) NOT NULL,
    [A01903] int NOT NULL
);

// B01T Amazon認証情報
CREATE TABLE [B01T] (
    [B01000] nvarchar(64) NOT NULL PRIMARY KEY,
    [B01001] nvarchar(max) NOT NULL,
    [B01002] nvarchar(max) NOT NULL,
    [B01101] nvarchar(64) NOT NULL,
    [B01801] nvarchar(max) NOT NULL,
    [B01901] nvarchar(17) NOT NULL,
    [B01902] nvarchar(17) NOT NULL,
    [B01903] int NOT NULL
);

// B02T Azureアプリケーション
CREATE TABLE [B02T] (
    [B02000] nvarchar(64) NOT NULL PRIMARY KEY,
    [B02001] nvarchar(max) NOT NULL,
    [B02101] nvarchar(64) NOT NULL,
    [B02801] nvarchar(max) NOT NULL,
    [B02901] nvarchar(17) NOT NULL,
    [B02902] nvarchar(17) NOT NULL,
    [B02903] int NOT NULL
);
GO
