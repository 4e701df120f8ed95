-- 認証データベース(DramevelNinsho): 店舗ごとの WEB データベースのサーバと DB 名
CREATE TABLE T_サーバ管理 (
    サーバID nvarchar(100),
    サーバ名 nvarchar(100)
);

CREATE TABLE T_DB管理 (
    店舗コード nvarchar(100),
    サーバID nvarchar(100),
    DB名 nvarchar(100)
);
