-- WEB 予約データベース(DramevelWeb): CommonSQL_WEB が読み書きするテーブル
CREATE TABLE 店舗マスタ (
    店舗コード nvarchar(100),
    予約可能期間 datetime,
    予約受付開始可能日 int,
    予約受付開始可能時間 int,
    予約キャンセル開始可能日 int,
    予約キャンセル開始可能時間 int,
    予約店舗キャンセル可能FLG nvarchar(100),
    開店時間 nvarchar(100),
    閉店時間 nvarchar(100),
    WEB予約FLG nvarchar(100)
);

CREATE TABLE システム管理テーブル (
    WEB予約チェック時間 int,
    BESTグループ会社ID nvarchar(100)
);

CREATE TABLE 定休日登録テーブル (
    店舗コード nvarchar(100),
    定休日 nvarchar(100)
);

CREATE TABLE 処理中テーブル (
    ID nvarchar(100),
    開始日時 datetime
);

CREATE TABLE WEB予約更新確認テーブル (
    店舗コード nvarchar(100),
    更新FLG nvarchar(100),
    更新日 datetime
);

CREATE TABLE 従業者マスタ (
    店舗コード nvarchar(100),
    社員番号 nvarchar(100),
    従業者名 nvarchar(100),
    WEB予約呼名 nvarchar(100)
);

CREATE TABLE レッスンテーブル (
    店舗コード nvarchar(100),
    予約コード nvarchar(100),
    技術コード nvarchar(100),
    技術者コード nvarchar(100),
    予約種別 nvarchar(100)
);

CREATE TABLE 予約技術商品マスタ (
    店舗コード nvarchar(100),
    技術商品コード nvarchar(100),
    技術商品名 nvarchar(100),
    難易度 int,
    レッスンFLG int
);

CREATE TABLE WEB予約区分マスタ (
    コード nvarchar(100),
    コード名 nvarchar(100)
);

CREATE TABLE 予約技術商品WEB予約区分マスタ (
    店舗コード nvarchar(100),
    技術商品コード nvarchar(100),
    WEB予約区分コード nvarchar(100)
);

CREATE TABLE 技術商品マスタ (
    店舗コード nvarchar(100),
    技術商品コード nvarchar(100),
    技術商品名 nvarchar(100),
    技術商品名正式名称 nvarchar(100)
);

CREATE TABLE チケットマスタ (
    チケットコード nvarchar(100)
);

CREATE TABLE チケット売上テーブル (
    店舗コード nvarchar(100),
    チケット売上伝票コード nvarchar(100),
    顧客コード nvarchar(100)
);

CREATE TABLE チケット売上明細テーブル (
    店舗コード nvarchar(100),
    チケット売上伝票コード nvarchar(100),
    チケットコード nvarchar(100),
    チケット名 nvarchar(100),
    有効期限 datetime
);

CREATE TABLE チケット購入履歴テーブル (
    店舗コード nvarchar(100),
    チケット売上伝票コード nvarchar(100),
    チケット発行No nvarchar(100),
    チケットコード nvarchar(100),
    チケットパターンコード nvarchar(100),
    金額 decimal(18, 0),
    開始日 datetime
);

CREATE TABLE チケット回収履歴テーブル (
    店舗コード nvarchar(100),
    チケット発行No nvarchar(100),
    仮売上FLG nvarchar(100)
);

CREATE TABLE チケット返金履歴テーブル (
    店舗コード nvarchar(100),
    チケット発行No nvarchar(100)
);

CREATE TABLE 予約テーブル (
    店舗コード nvarchar(100),
    予約コード nvarchar(100),
    顧客コード nvarchar(100),
    予約時間 datetime,
    予約分数 int,
    顧客名 nvarchar(100),
    予約日 datetime,
    受付日 datetime,
    受付時間 datetime,
    来店時間 datetime,
    開始時間 datetime,
    終了時間 datetime,
    マス目 int,
    技術コード nvarchar(100),
    技術者コード nvarchar(100),
    レッスンコード nvarchar(100),
    椅子コード nvarchar(100),
    新規区分 nvarchar(100),
    指名区分 nvarchar(100),
    予約区分 nvarchar(100),
    仮売上_FLG nvarchar(100),
    受付者コード nvarchar(100),
    予約時間_sub datetime,
    予約分数_sub int,
    マス目_sub int,
    技術コード_sub nvarchar(100),
    技術者コード_sub nvarchar(100),
    椅子コード_sub nvarchar(100),
    予約時間_sub2 datetime,
    予約分数_sub2 int,
    マス目_sub2 int,
    技術コード_sub2 nvarchar(100),
    技術者コード_sub2 nvarchar(100),
    椅子コード_sub2 nvarchar(100),
    来店動機 nvarchar(100),
    取得日時 datetime,
    紹介者コード nvarchar(100),
    紹介者 nvarchar(100),
    誕生年 int,
    誕生月 int,
    誕生日 int,
    指名区分_sub nvarchar(100),
    指名区分_sub2 nvarchar(100),
    予約時間_sub3 datetime,
    技術コード_sub3 nvarchar(100),
    技術者コード_sub3 nvarchar(100),
    マス目_sub3 int,
    予約分数_sub3 int,
    椅子コード_sub3 nvarchar(100),
    指名区分_sub3 nvarchar(100),
    予約時間_sub4 datetime,
    技術コード_sub4 nvarchar(100),
    技術者コード_sub4 nvarchar(100),
    マス目_sub4 int,
    予約分数_sub4 int,
    椅子コード_sub4 nvarchar(100),
    指名区分_sub4 nvarchar(100),
    予約時間_sub5 datetime,
    技術コード_sub5 nvarchar(100),
    技術者コード_sub5 nvarchar(100),
    マス目_sub5 int,
    予約分数_sub5 int,
    椅子コード_sub5 nvarchar(100),
    指名区分_sub5 nvarchar(100),
    コメント nvarchar(100),
    キャンセル待ちFLG nvarchar(100),
    時間チェック対象 nvarchar(100),
    椅子コード_前 nvarchar(100),
    椅子コード_後 nvarchar(100),
    椅子コード_sub_前 nvarchar(100),
    椅子コード_sub_後 nvarchar(100),
    椅子コード_sub2_前 nvarchar(100),
    椅子コード_sub2_後 nvarchar(100),
    椅子コード_sub3_前 nvarchar(100),
    椅子コード_sub3_後 nvarchar(100),
    椅子コード_sub4_前 nvarchar(100),
    椅子コード_sub4_後 nvarchar(100),
    椅子コード_sub5_前 nvarchar(100),
    椅子コード_sub5_後 nvarchar(100),
    グループ nvarchar(100)
);

CREATE TABLE WEB予約削除テーブル (
    店舗コード nvarchar(100),
    予約コード nvarchar(100),
    顧客コード nvarchar(100),
    予約時間 datetime,
    予約分数 int,
    顧客名 nvarchar(100),
    予約日 datetime,
    受付日 datetime,
    受付時間 datetime,
    来店時間 datetime,
    開始時間 datetime,
    終了時間 datetime,
    マス目 int,
    技術コード nvarchar(100),
    技術者コード nvarchar(100),
    椅子コード nvarchar(100),
    新規区分 nvarchar(100),
    指名区分 nvarchar(100),
    予約区分 nvarchar(100),
    仮売上_FLG nvarchar(100),
    受付者コード nvarchar(100),
    予約時間_sub datetime,
    予約分数_sub int,
    マス目_sub int,
    技術コード_sub nvarchar(100),
    技術者コード_sub nvarchar(100),
    椅子コード_sub nvarchar(100),
    予約時間_sub2 datetime,
    予約分数_sub2 int,
    マス目_sub2 int,
    技術コード_sub2 nvarchar(100),
    技術者コード_sub2 nvarchar(100),
    椅子コード_sub2 nvarchar(100),
    来店動機 nvarchar(100),
    取得日時 datetime,
    紹介者コード nvarchar(100),
    紹介者 nvarchar(100),
    誕生年 int,
    誕生月 int,
    誕生日 int,
    指名区分_sub nvarchar(100),
    指名区分_sub2 nvarchar(100),
    予約時間_sub3 datetime,
    技術コード_sub3 nvarchar(100),
    技術者コード_sub3 nvarchar(100),
    マス目_sub3 int,
    予約分数_sub3 int,
    椅子コード_sub3 nvarchar(100),
    指名区分_sub3 nvarchar(100),
    予約時間_sub4 datetime,
    技術コード_sub4 nvarchar(100),
    技術者コード_sub4 nvarchar(100),
    マス目_sub4 int,
    予約分数_sub4 int,
    椅子コード_sub4 nvarchar(100),
    指名区分_sub4 nvarchar(100),
    予約時間_sub5 datetime,
    技術コード_sub5 nvarchar(100),
    技術者コード_sub5 nvarchar(100),
    マス目_sub5 int,
    予約分数_sub5 int,
    椅子コード_sub5 nvarchar(100),
    指名区分_sub5 nvarchar(100),
    コメント nvarchar(100),
    キャンセル待ちFLG nvarchar(100),
    時間チェック対象 nvarchar(100),
    椅子コード_前 nvarchar(100),
    椅子コード_後 nvarchar(100),
    椅子コード_sub_前 nvarchar(100),
    椅子コード_sub_後 nvarchar(100),
    椅子コード_sub2_前 nvarchar(100),
    椅子コード_sub2_後 nvarchar(100),
    椅子コード_sub3_前 nvarchar(100),
    椅子コード_sub3_後 nvarchar(100),
    椅子コード_sub4_前 nvarchar(100),
    椅子コード_sub4_後 nvarchar(100),
    椅子コード_sub5_前 nvarchar(100),
    椅子コード_sub5_後 nvarchar(100),
    グループ nvarchar(100),
    予約取得日時 datetime,
    更新日時 datetime
);
