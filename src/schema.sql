create table platforms (id integer primary key, title text);
create table types (id integer primary key, title text);
create table tags (id integer primary key, title text);
create table sizes (id integer primary key);
create table data (id integer primary key, data blob);
create table icons (id integer primary key, created integer, platform_id integer, meta_id integer, title text);
create table icons_to_tags (icon_id integer, tag_id integer);
create table files (id integer primary key, relative_path text, filename text, type_id integer, size integer, file_exists integer, icon_id integer, icon_data_id integer, thumb_data_id integer, couchbase_id text);
create virtual table meta using fts4(title, category, tags);
