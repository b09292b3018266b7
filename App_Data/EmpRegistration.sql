-- Id is read as a 32-bit int by the key's declared type; RowId gives it identity values 1, 2, ...
CREATE TABLE EmpRegistration (
  RowId INTEGER PRIMARY KEY AUTOINCREMENT,
  Id int GENERATED ALWAYS AS (RowId) VIRTUAL UNIQUE,
  Name nvarchar(50) NOT NULL,
  Address nvarchar(100),
  City nvarchar(50)
);
