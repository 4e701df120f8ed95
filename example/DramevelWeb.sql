-- 例のサンプルデータ: WEB 予約データベース(日付は読み込んだ日から)
INSERT INTO 店舗マスタ (店舗コード, 予約可能期間, 予約受付開始可能日, 予約受付開始可能時間, 予約キャンセル開始可能日, 予約キャンセル開始可能時間, 予約店舗キャンセル可能FLG, 開店時間, 閉店時間, WEB予約FLG) VALUES
('S001', GETDATE() + 60, 1, 10, 1, 18, '1', '10', '21', '1');
INSERT INTO システム管理テーブル (WEB予約チェック時間, BESTグループ会社ID) VALUES (1, 'BEST01');
INSERT INTO 定休日登録テーブル (店舗コード, 定休日) VALUES ('S001', CONVERT(NVARCHAR, GETDATE() + 7, 112));
INSERT INTO 処理中テーブル (ID, 開始日時) VALUES ('S001', GETDATE());
INSERT INTO WEB予約更新確認テーブル (店舗コード, 更新FLG, 更新日) VALUES ('S001', '0', GETDATE());

INSERT INTO 従業者マスタ (店舗コード, 社員番号, 従業者名, WEB予約呼名) VALUES
('S001', 'E01', '鈴木 一郎', 'スズキ先生'),
('S001', 'E02', '高橋 美咲', NULL);
INSERT INTO 予約技術商品マスタ (店舗コード, 技術商品コード, 技術商品名, 難易度, レッスンFLG) VALUES
('S001', '1101', 'ヨガ入門', 1, 0),
('S001', '1102', 'ピラティス', 2, 0),
('S001', '1103', 'ストレッチ', NULL, 0);
INSERT INTO WEB予約区分マスタ (コード, コード名) VALUES ('01', 'ヨガ'), ('02', 'ピラティス');
INSERT INTO 予約技術商品WEB予約区分マスタ (店舗コード, 技術商品コード, WEB予約区分コード) VALUES
('S001', '1101', '01'),
('S001', '1102', '02'),
('S001', '1103', '01');
INSERT INTO レッスンテーブル (店舗コード, 予約コード, 技術コード, 技術者コード, 予約種別) VALUES
('S001', CONVERT(NVARCHAR, GETDATE(), 112) + '0001', '1101', 'E01', '0'),
('S001', CONVERT(NVARCHAR, GETDATE(), 112) + '0002', '1102', 'E02', '0'),
('S001', CONVERT(NVARCHAR, GETDATE(), 112) + '0003', '1103', 'E01', '0'),
('S001', CONVERT(NVARCHAR, GETDATE() + 1, 112) + '0001', '1101', 'E01', '0'),
('S001', CONVERT(NVARCHAR, GETDATE() + 2, 112) + '0001', '1102', 'E02', '0');

INSERT INTO 予約テーブル (店舗コード, 予約コード, 顧客コード, 顧客名, 予約日, 予約時間, 予約分数, 技術コード, 技術者コード, レッスンコード) VALUES
('S001', CONVERT(NVARCHAR, GETDATE() + 1, 112) + '0101', '000001', '山田 花子', CAST(CONVERT(NVARCHAR, GETDATE() + 1, 112) AS datetime), '19000101 10:00:00', 60, '1101', 'E01', CONVERT(NVARCHAR, GETDATE() + 1, 112) + '0001'),
('S001', CONVERT(NVARCHAR, GETDATE() + 2, 112) + '0101', '000001', '山田 花子', CAST(CONVERT(NVARCHAR, GETDATE() + 2, 112) AS datetime), '19000101 19:00:00', 45, '1102', 'E02', CONVERT(NVARCHAR, GETDATE() + 2, 112) + '0001'),
('S001', CONVERT(NVARCHAR, GETDATE() + 1, 112) + '0102', '000002', '佐藤 太郎', CAST(CONVERT(NVARCHAR, GETDATE() + 1, 112) AS datetime), '19000101 10:00:00', 60, '1101', 'E01', CONVERT(NVARCHAR, GETDATE() + 1, 112) + '0001');

INSERT INTO 技術商品マスタ (店舗コード, 技術商品コード, 技術商品名, 技術商品名正式名称) VALUES ('S001', '1101', 'ヨガ', 'ヨガ入門 5回券');
INSERT INTO チケットマスタ (チケットコード) VALUES ('T05');
INSERT INTO チケット売上テーブル (店舗コード, チケット売上伝票コード, 顧客コード) VALUES ('S001', 'D0001', '000001');
INSERT INTO チケット売上明細テーブル (店舗コード, チケット売上伝票コード, チケットコード, チケット名, 有効期限) VALUES
('S001', 'D0001', 'T05', 'ヨガ 5回券', CAST(CONVERT(NVARCHAR, GETDATE() + 90, 112) AS datetime));
INSERT INTO チケット購入履歴テーブル (店舗コード, チケット売上伝票コード, チケット発行No, チケットコード, チケットパターンコード, 金額, 開始日) VALUES
('S001', 'D0001', 'A0000001-1', 'T05', '1101', 10000, CAST(CONVERT(NVARCHAR, GETDATE(), 112) AS datetime)),
('S001', 'D0001', 'A0000001-2', 'T05', '1101', 10000, CAST(CONVERT(NVARCHAR, GETDATE(), 112) AS datetime)),
('S001', 'D0001', 'A0000001-3', 'T05', '1101', 10000, CAST(CONVERT(NVARCHAR, GETDATE(), 112) AS datetime)),
('S001', 'D0001', 'A0000001-4', 'T05', '1101', 10000, CAST(CONVERT(NVARCHAR, GETDATE(), 112) AS datetime)),
('S001', 'D0001', 'A0000001-5', 'T05', '1101', 10000, CAST(CONVERT(NVARCHAR, GETDATE(), 112) AS datetime));
INSERT INTO チケット回収履歴テーブル (店舗コード, チケット発行No, 仮売上FLG) VALUES ('S001', 'A0000001-1', '0'), ('S001', 'A0000001-2', '0');
INSERT INTO チケット返金履歴テーブル (店舗コード, チケット発行No) VALUES ('S001', 'A0000001-5');
