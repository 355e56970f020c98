-- The sample database of the XSqlModelGenerator start program (created as sample.db).
CREATE TABLE sys_user (id INTEGER PRIMARY KEY, user_name TEXT NOT NULL, email TEXT, created DATETIME);
CREATE TABLE sys_role (id INTEGER PRIMARY KEY, role_name TEXT NOT NULL);
CREATE TABLE T_Order (order_id INTEGER PRIMARY KEY, user_id INTEGER NOT NULL, amount DECIMAL(10,2), paid BOOLEAN);
CREATE TABLE product (id INTEGER PRIMARY KEY, name TEXT NOT NULL, price REAL, picture BLOB);
CREATE VIEW v_user_order AS SELECT u.user_name, o.amount FROM sys_user u JOIN T_Order o ON o.user_id = u.id;
INSERT INTO sys_user (id, user_name, email) VALUES (1, 'admin', 'admin@example.com');
INSERT INTO T_Order (order_id, user_id, amount, paid) VALUES (1, 1, 12.5, 1);
