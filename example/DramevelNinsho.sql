-- 例のサンプルデータ: 認証データベース(WEB データベースはこのマシンのスタンドイン)
INSERT INTO T_サーバ管理 (サーバID, サーバ名) VALUES ('1', '127.0.0.1');
INSERT INTO T_DB管理 (店舗コード, サーバID, DB名) VALUES ('S001', '1', 'DramevelWeb');
