-- 博客数据库的表结构(SQLite 语法,供 stubs/ 中的 Access 替身使用)。
CREATE TABLE category (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT NOT NULL, description TEXT, parentid INTEGER NOT NULL DEFAULT 0);
CREATE TABLE comment (id INTEGER PRIMARY KEY AUTOINCREMENT, pid INTEGER NOT NULL, name TEXT NOT NULL, email TEXT NOT NULL, website TEXT NOT NULL, content TEXT NOT NULL, date DATETIME NOT NULL);
CREATE TABLE config ([key] TEXT NOT NULL, name TEXT NOT NULL, description TEXT NOT NULL, url TEXT NOT NULL, email TEXT NOT NULL, title TEXT NOT NULL, metakeyword TEXT NOT NULL, metadescription TEXT NOT NULL, custom TEXT NOT NULL, flag TINYINT NOT NULL DEFAULT 0);
INSERT INTO config VALUES ('', '', '', '', '', '', '', '', '', 0);
CREATE TABLE [user] (info TEXT NOT NULL);
INSERT INTO [user] VALUES ('');
CREATE TABLE w_user ([username] TEXT PRIMARY KEY, [password] TEXT NOT NULL, type INTEGER NOT NULL DEFAULT 0, email TEXT NOT NULL);
CREATE TABLE w_role (rolename TEXT PRIMARY KEY, description TEXT NOT NULL);
CREATE TABLE w_userrolerelation ([username] TEXT NOT NULL, rolename TEXT NOT NULL);
CREATE TABLE w_operation (name TEXT NOT NULL, description TEXT NOT NULL);
CREATE TABLE w_roleoperationrelation (rolename TEXT NOT NULL, name TEXT NOT NULL);
