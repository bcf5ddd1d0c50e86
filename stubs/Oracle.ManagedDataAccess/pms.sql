-- Stand-in for the PMS (Oracle) database: the tables and columns that DatabaseProvider.GetLicenseName reads, and Oracle's nvl for its calls.
create table Installed_app_licenses (resort varchar(20), resort_name varchar(80), number_rooms integer, active_yn char(1), application varchar(40));
create table wuss (wuss_name varchar(40), wuss_value varchar(80));
create function nvl(integer, integer) returns integer as 'select coalesce($1, $2)' language sql;
create function nvl(text, integer) returns text as 'select coalesce($1, $2::text)' language sql;
