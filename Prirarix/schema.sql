-- Jornadas de Prirarix: una fila por usuario de Desktime y dia, con las cifras de DayData.
CREATE TABLE IF NOT EXISTS workday (
    id INT AUTO_INCREMENT PRIMARY KEY,
    day DATE NOT NULL,
    desktimeId INT NOT NULL,
    everhourId VARCHAR(64) NOT NULL DEFAULT '',
    userName VARCHAR(255) NOT NULL DEFAULT '',
    email VARCHAR(255) NOT NULL DEFAULT '',
    startTime VARCHAR(32) NOT NULL DEFAULT '',
    endTime VARCHAR(32) NOT NULL DEFAULT '',
    atWorkTime INT NOT NULL DEFAULT 0,
    desktimeTime INT NOT NULL DEFAULT 0,
    realDesktimeTime INT NOT NULL DEFAULT 0,
    realEverhourTime INT NOT NULL DEFAULT 0,
    lunchTime INT NOT NULL DEFAULT 0,
    pinchoTime INT NOT NULL DEFAULT 0,
    totalOffline INT NOT NULL DEFAULT 0,
    requiredDailyTime INT NOT NULL DEFAULT 0,
    UNIQUE KEY workday_day (desktimeId, day)
);
