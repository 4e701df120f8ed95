-- 例のサンプルデータ: 店舗データベース
INSERT INTO 管理テーブル (会員番号, 新消費税率, ポイント区分) VALUES ('S001', 0.1, '1');

INSERT INTO 顧客マスタ (顧客コード, 顧客名, カナ名, 初来店日, BEST会員FLG, BEST会員拒否FLG, BEST退会FLG) VALUES
('000001', '山田 花子', 'ヤマダ ハナコ', '20240401', '1', NULL, NULL),
('000002', '佐藤 太郎', 'サトウ タロウ', NULL, NULL, NULL, NULL);
