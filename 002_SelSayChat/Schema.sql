-- Chat history: the column order fits the history reader (1 sender, 3 message, 5 rich flag, 7 time).
CREATE TABLE _LiaoT (
    _Id INTEGER PRIMARY KEY AUTOINCREMENT,
    _Endpoint TEXT,
    _sUsErId TEXT,
    _Message TEXT,
    _MessageOnly TEXT,
    _IsRich TEXT,
    _IfSee INTEGER,
    _sTime TEXT,
    _LocalId TEXT,
    _iTime TEXT,
    _iTiCk TEXT
);

-- Local settings: _IfEnter 1 = Enter sends, 0 = Ctrl+Enter sends.
CREATE TABLE _User (
    _Id INTEGER PRIMARY KEY,
    _IfEnter INTEGER
);

INSERT INTO _User (_Id, _IfEnter) VALUES (1, 1);
