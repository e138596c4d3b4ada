-- SQLite schema for TMeasureSQLiteDAL; the host applies it to a new database file.
CREATE TABLE TMeasureData (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    CarID TEXT,
    MeasPointName TEXT,
    DimensionName TEXT,
    NormalValue TEXT,
    LowerTolVal TEXT,
    UpperTolVal TEXT,
    MeasureValue TEXT,
    MeasureDate TEXT,
    MeasureItemResult TEXT,
    Remark TEXT
);

CREATE TABLE TMeasureResult (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    CarID TEXT,
    SumMeasureItems INTEGER,
    GoodMeasureItems INTEGER,
    NoGoodMeasureItems INTEGER,
    RejectMeasureItems INTEGER,
    FPY TEXT,
    MeasureDate TEXT,
    Result INTEGER,
    Remark TEXT
);

CREATE TABLE TTolerance (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    CarType TEXT,
    MeasurePointName TEXT,
    DimensionName TEXT,
    TolLower REAL,
    TolUpper REAL,
    CreateTime TEXT,
    Remark TEXT
);

CREATE TABLE MaintenanceInfo (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Station1PartID TEXT,
    Station2PartID TEXT,
    Station3PartID TEXT
);

INSERT INTO MaintenanceInfo (Id, Station1PartID, Station2PartID, Station3PartID) VALUES (1, 'empty', 'empty', 'empty');
