-- MapAuthor database: schema and the rows the program needs.
-- Jet's Long Integer is INT, Double is DOUBLE, Text is TEXT COLLATE NOCASE (Jet compares text without case).
-- QuasaVia's MetaTable takes the first column of a table as its id, named <table>_id.
-- Colours are ARGB integers (Color.ToArgb); opacities run 0-255.

create table id_control (next_id INT);
create table newinst (newinst_flag INT);

create table meta_table (meta_table_id INT, meta_table_table TEXT COLLATE NOCASE, meta_table_title TEXT COLLATE NOCASE,
  meta_table_caption TEXT COLLATE NOCASE, meta_table_descr TEXT COLLATE NOCASE, meta_table_idfield TEXT COLLATE NOCASE,
  help_topic_id INT NOT NULL DEFAULT 0, meta_table_maxfree INT NOT NULL DEFAULT 0);
create table meta_lookup (meta_table_id INT, meta_lookup_field TEXT COLLATE NOCASE, meta_lookup_sql TEXT COLLATE NOCASE,
  meta_lookup_idfield TEXT COLLATE NOCASE, meta_lookup_dispfield TEXT COLLATE NOCASE);

create table sys_user (sys_user_id INT, sys_user_name TEXT COLLATE NOCASE);

-- Code lists: dim_grp_id 4000 representation, 6000 country, 8000 coordinate type, 11000 data type.
create table dimension (dimension_id INT, dim_grp_id INT, dimension_descr TEXT COLLATE NOCASE);
create table dim_link (dim_link_id INT, dim_grp_id INT, dimension_id INT, referrer_id INT);

-- view_type_id 1001 Google map, 1002 shapefile map; coord_type_id 8001 latitude/longitude.
create table map_view (map_view_id INT, map_view_name TEXT COLLATE NOCASE, view_type_id INT, sys_user_id INT,
  coord_type_id INT, back_theme_id INT, country_id INT, map_view_xc DOUBLE, map_view_yc DOUBLE, map_view_zoom DOUBLE,
  map_view_x1 DOUBLE, map_view_y1 DOUBLE, map_view_x2 DOUBLE, map_view_y2 DOUBLE);
create table user_view (user_view_id INT, sys_user_id INT, map_view_id INT,
  user_view_x1 DOUBLE, user_view_y1 DOUBLE, user_view_x2 DOUBLE, user_view_y2 DOUBLE);

-- layer_type_id 2001 shapefile layer, 2002 the map's user-graphics layer.
create table layer (layer_id INT, map_view_id INT, layer_type_id INT, layer_visible INT, layer_dispord INT,
  layer_name TEXT COLLATE NOCASE, layer_shapefile TEXT COLLATE NOCASE, rep_type_id INT, ext_data_id INT,
  default_theme_id INT, label_theme_id INT, layer_labelfield TEXT COLLATE NOCASE, layer_haslabels INT,
  layer_minscale DOUBLE, layer_maxscale DOUBLE, layer_resolution DOUBLE);
create table ext_data (ext_data_id INT, data_type_id INT, ext_data_file TEXT COLLATE NOCASE, ext_data_dbffile TEXT COLLATE NOCASE);
-- A layer's fields are shown as its info fields until the user turns them off. field_def_id numbers
-- itself, as an AutoNumber does: valneza's buildFieldDefsTable leaves it out of its insert.
create table field_def (field_def_id INTEGER PRIMARY KEY, layer_id INT, field_def_field TEXT COLLATE NOCASE, field_def_label TEXT COLLATE NOCASE,
  field_def_isinfo INT DEFAULT 1, field_def_prefix TEXT COLLATE NOCASE DEFAULT '', field_def_suffix TEXT COLLATE NOCASE DEFAULT '',
  field_def_dispord INT, field_def_format TEXT COLLATE NOCASE DEFAULT '', field_def_show INT);
-- rep_field_themetype 1 numeric range, 2 text value.
create table rep_field (rep_field_id INT, allow_delete INT, layer_id INT, theme_id INT, rep_field_label TEXT COLLATE NOCASE,
  rep_field_minval DOUBLE, rep_field_maxval DOUBLE, rep_field_field TEXT COLLATE NOCASE, rep_field_dispord INT,
  rep_field_themetype INT, rep_field_textvalue TEXT COLLATE NOCASE);

-- The value classes of a layer as valneza's Themes reads them (9003: a value class, not a default style).
create view ml_theme as select rep_field_id as ml_theme_id, layer_id as view_layer_id, rep_field_dispord as ml_theme_dispord,
  9003 as theme_type_id, rep_field_minval as ml_theme_min, rep_field_maxval as ml_theme_max, rep_field_label as ml_theme_label,
  rep_field_textvalue as ml_theme_text, theme_id, rep_field_field as ml_theme_field, rep_field_themetype as ml_theme_method
  from rep_field;

-- The features drawn on a map's user layer (feature_type_id 5001 point, 5003 line, 5005 polygon, 5011 ellipse:
-- the centre, then a point on the edge) and their vertices (x longitude, y latitude).
create table user_feat (user_feat_id INT, layer_id INT, feature_type_id INT, theme_id INT, user_feat_descr TEXT COLLATE NOCASE);
create table user_coord (user_coord_id INT, user_feat_id INT, user_coord_x DOUBLE, user_coord_y DOUBLE, user_coord_dispord INT);

create table theme (theme_id INT, theme_name TEXT COLLATE NOCASE, theme_type_id INT, theme_linecolour INT, theme_linewidth INT,
  theme_isfilledline INT, theme_linefillwidth INT, theme_linefillcolour INT, theme_lineopacity INT, theme_fillopacity INT,
  theme_fillstyle INT, theme_fillcolour INT, theme_hastextbox INT, theme_textboxcolour INT, theme_texboxwidth INT,
  theme_textboxfill INT, theme_textfont TEXT COLLATE NOCASE, theme_textsize INT, theme_textscalable INT, theme_texthalign INT,
  theme_textvalign INT, theme_textangle DOUBLE, theme_textcolour INT, theme_symbolfile TEXT COLLATE NOCASE,
  theme_symbolurl TEXT COLLATE NOCASE, theme_symboltype INT, theme_symbolsize INT, theme_symbolscalable INT, theme_symbolchar INT);

insert into id_control values (2000000);
insert into newinst values (0);

insert into meta_table values (1, 'map_view', 'Map', 'Map properties', 'A map view', 'map_view_id', 0, 0);
insert into meta_table values (2, 'layer', 'Layer', 'Layer properties', 'A layer of a map', 'layer_id', 0, 0);
insert into meta_table values (3, 'dimension', 'Code', 'Code', 'A code of a code list', 'dimension_id', 0, 0);
insert into meta_table values (4, 'field_def', 'Field', 'Field', 'A field of a layer', 'field_def_id', 0, 0);
insert into meta_table values (5, 'theme', 'Theme', 'Theme', 'A drawing style', 'theme_id', 0, 0);
insert into meta_table values (6, 'user_view', 'View', 'View', 'A user''s view of a map', 'user_view_id', 0, 0);
insert into meta_table values (7, 'sys_user', 'User', 'User', 'A user', 'sys_user_id', 0, 0);
insert into meta_table values (10, 'rep_field', 'Class', 'Class', 'A thematic class of a layer', 'rep_field_id', 0, 0);
insert into meta_table values (12, 'ext_data', 'External data', 'External data', 'The data of a layer', 'ext_data_id', 0, 0);

insert into meta_lookup values (1, 'country_id', 'select dimension_id, dimension_descr from dimension where dim_grp_id=6000 order by dimension_descr', 'dimension_id', 'dimension_descr');
insert into meta_lookup values (1, 'coord_type_id', 'select dimension_id, dimension_descr from dimension where dim_grp_id=8000 order by dimension_id', 'dimension_id', 'dimension_descr');

insert into sys_user values (1, 'MapAuthor user');

insert into dimension values (4001, 4000, 'Single theme');
insert into dimension values (4002, 4000, 'Distinct values');
insert into dimension values (4003, 4000, 'Numeric ranges');
insert into dimension values (4004, 4000, 'Pie charts');
insert into dimension values (4005, 4000, 'Bar charts');
insert into dimension values (6185, 6000, 'United Kingdom');
insert into dimension values (6186, 6000, 'South Africa');
insert into dimension values (6187, 6000, 'United States');
insert into dimension values (8001, 8000, 'Latitude / longitude');
insert into dimension values (8002, 8000, 'Projected (X / Y)');
insert into dimension values (11001, 11000, 'No external data');
insert into dimension values (11002, 11000, 'External DBF file');

-- theme_type_id 9001: a style new layers and classes start from; 9002: a fixed style (1000001, every new map's
-- background, and 1000006, the labels, whose text is drawn with its fill); 9003: a layer's or class's own copy.
insert into theme values (1000001, 'Background', 9002, -16777216, 0, 0, 0, -1, 255, 255, 0, -1, 0, 0, 0, 0, 'Arial', 10, 1, 1, 0, 0, -16777216, '', '', 0, 4, 0, 0);
insert into theme values (1000002, 'Red', 9001, -16777216, 1, 0, 0, -1, 255, 255, 0, -2354116, 0, 0, 0, 0, 'Arial', 10, 1, 1, 0, 0, -16777216, '', '', 0, 6, 0, 0);
insert into theme values (1000003, 'Green', 9001, -16777216, 1, 0, 0, -1, 255, 255, 0, -7278960, 0, 0, 0, 0, 'Arial', 10, 1, 1, 0, 0, -16777216, '', '', 0, 6, 0, 0);
insert into theme values (1000004, 'Blue', 9001, -16777216, 1, 0, 0, -1, 255, 255, 0, -12156236, 0, 0, 0, 0, 'Arial', 10, 1, 1, 0, 0, -16777216, '', '', 0, 6, 0, 0);
insert into theme values (1000005, 'Yellow', 9001, -16777216, 1, 0, 0, -1, 255, 255, 0, -256, 0, 0, 0, 0, 'Arial', 10, 1, 1, 0, 0, -16777216, '', '', 0, 6, 0, 0);
insert into theme values (1000006, 'Labels', 9002, -16777216, 1, 0, 0, -1, 255, 255, 0, -16777216, 0, 0, 0, 0, 'Arial', 9, 1, 1, 0, 0, -16777216, '', '', 0, 6, 0, 0);
