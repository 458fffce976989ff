#!/usr/bin/env bash
# Stand-in for ProcessMaker's MySQL server: MariaDB from Debian's packages, with the database, user
# and dynaform table (only the columns Program.cs reads) that App.config names. It puts in no rows.
set -e
command -v mariadbd >/dev/null || { apt-get update && apt-get install -y mariadb-server; }
service mariadb start
mariadb <<'SQL'
CREATE DATABASE IF NOT EXISTS wf_workflow;
CREATE USER IF NOT EXISTS 'wf_workflow'@'localhost' IDENTIFIED BY 'wf_workflow';
GRANT ALL ON wf_workflow.* TO 'wf_workflow'@'localhost';
CREATE TABLE IF NOT EXISTS wf_workflow.dynaform (DYN_UID VARCHAR(32) PRIMARY KEY,
  PRO_UID VARCHAR(32), DYN_TYPE VARCHAR(20), DYN_FILENAME VARCHAR(100));
SQL
