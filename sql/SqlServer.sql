-- SQL Server schema for TMeasureMSSQLDAL and SQLHelper; apply it to a new database.
CREATE TABLE TMeasureResult (
    Id int identity(1,1) primary key,
    CarID nvarchar(50),
    CarType nvarchar(50),
    SumMeasureItems int,
    GoodMeasureItems int,
    NoGoodMeasureItems int,
    RejectMeasureItems int,
    FPY nvarchar(50),
    MeasureDate nvarchar(50),
    Result int,
    Remark nvarchar(200)
);

CREATE TABLE TMeasureData (
    Id int identity(1,1) primary key,
    CarID nvarchar(50),
    CarType nvarchar(50),
    MeasPointName nvarchar(50),
    DimensionName nvarchar(50),
    NormalValue nvarchar(50),
    LowerTolVal nvarchar(50),
    UpperTolVal nvarchar(50),
    MeasureValue nvarchar(50),
    MeasureItemResult nvarchar(50),
    MeasureDate nvarchar(50),
    Remark nvarchar(200)
);

CREATE TABLE TTolerance (
    Id int identity(1,1) primary key,
    CarType nvarchar(50),
    MeasurePointName nvarchar(50),
    DimensionName nvarchar(50),
    TolLower float,
    TolUpper float,
    CreateTime nvarchar(50),
    Remark nvarchar(200)
);

CREATE TABLE TRange (
    Id int identity(1,1) primary key,
    CarType nvarchar(50),
    RangeName nvarchar(50),
    RangePoint nvarchar(50),
    RangeLower float,
    RangeUpper float,
    CreateTime nvarchar(50),
    Remark nvarchar(200)
);

CREATE TABLE TRangeData (
    Id int identity(1,1) primary key,
    CarID nvarchar(50),
    RangeName nvarchar(50),
    RangeValue nvarchar(50),
    RangeLowUpp nvarchar(50),
    Result nvarchar(50),
    CreateTime nvarchar(50),
    Remark nvarchar(200)
);

CREATE TABLE TTempSaveVIN (
    Id int identity(1,1) primary key,
    CarVIN nvarchar(50)
);

CREATE TABLE MaintenanceInfo (
    Id int identity(1,1) primary key,
    Station1PartID nvarchar(50),
    Station2PartID nvarchar(50),
    Station3PartID nvarchar(50),
    Station4PartID nvarchar(50),
    Station5PartID nvarchar(50),
    Station6PartID nvarchar(50),
    Station7PartID nvarchar(50)
);

INSERT INTO MaintenanceInfo (Station1PartID, Station2PartID, Station3PartID, Station4PartID, Station5PartID, Station6PartID, Station7PartID)
VALUES ('empty', 'empty', 'empty', 'empty', 'empty', 'empty', 'empty');

CREATE TABLE TWorkpieceList (
    Id int identity(1,1) primary key,
    WorkpieceID nvarchar(50),
    DrawerID nvarchar(50),
    WorkpieceType nvarchar(50),
    TrayType nvarchar(50),
    WorkpieceStatus nvarchar(50),
    WorkpiecePos nvarchar(50)
);
