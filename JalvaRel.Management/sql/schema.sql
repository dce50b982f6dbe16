-- The monitoring database that JalvaRel.Management works on (MySQL/MariaDB): every table and
-- column its SQL uses, and the stored function fn_getRootGroup. Detail rows go with their owner
-- (ON DELETE CASCADE).

CREATE TABLE dic_decimation_algo (
  id_decimation_algo INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  e_value VARCHAR(64) NOT NULL
) ENGINE=InnoDB;

CREATE TABLE dic_object (
  id_object INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  parent_id INT UNSIGNED NULL,
  s_name VARCHAR(255) NOT NULL,
  s_type VARCHAR(64) NOT NULL,
  FOREIGN KEY (parent_id) REFERENCES dic_object (id_object) ON DELETE CASCADE
) ENGINE=InnoDB;

CREATE TABLE dic_object_settings (
  id_object INT UNSIGNED NOT NULL,
  s_key VARCHAR(64) NOT NULL,
  s_value VARCHAR(1024) NULL,
  FOREIGN KEY (id_object) REFERENCES dic_object (id_object) ON DELETE CASCADE
) ENGINE=InnoDB;

CREATE TABLE dic_object_role (
  id_object INT UNSIGNED NOT NULL,
  id_role INT UNSIGNED NOT NULL,
  FOREIGN KEY (id_object) REFERENCES dic_object (id_object) ON DELETE CASCADE
) ENGINE=InnoDB;

CREATE TABLE dat_device (
  id_device INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_object INT UNSIGNED NOT NULL,
  s_name VARCHAR(255) NOT NULL,
  s_type VARCHAR(64) NOT NULL,
  addr SMALLINT UNSIGNED NOT NULL DEFAULT 1,
  rate INT UNSIGNED NOT NULL DEFAULT 0,
  online INT NOT NULL DEFAULT 0,
  time_offset DOUBLE NOT NULL DEFAULT 0,
  unique_number INT UNSIGNED NOT NULL,
  FOREIGN KEY (id_object) REFERENCES dic_object (id_object) ON DELETE CASCADE
) ENGINE=InnoDB;

CREATE TABLE dat_device_attribute (
  id_device INT UNSIGNED NOT NULL,
  id_attribute INT NOT NULL,
  s_value VARCHAR(255) NULL,
  FOREIGN KEY (id_device) REFERENCES dat_device (id_device) ON DELETE CASCADE
) ENGINE=InnoDB;

CREATE TABLE dat_device_virtual (
  id_device_virtual INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_object INT UNSIGNED NOT NULL,
  id_device INT UNSIGNED NOT NULL,
  FOREIGN KEY (id_object) REFERENCES dic_object (id_object) ON DELETE CASCADE,
  FOREIGN KEY (id_device) REFERENCES dat_device (id_device) ON DELETE CASCADE
) ENGINE=InnoDB;

CREATE TABLE dic_group (
  id_group INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  parent_id INT UNSIGNED NULL,
  s_name VARCHAR(255) NOT NULL,
  level INT NOT NULL DEFAULT 0,
  type VARCHAR(64) NOT NULL,
  channel INT UNSIGNED NULL,
  FOREIGN KEY (parent_id) REFERENCES dic_group (id_group) ON DELETE CASCADE
) ENGINE=InnoDB;

CREATE TABLE dat_device_group (
  id_device INT UNSIGNED NOT NULL,
  id_group INT UNSIGNED NOT NULL,
  FOREIGN KEY (id_device) REFERENCES dat_device (id_device) ON DELETE CASCADE,
  FOREIGN KEY (id_group) REFERENCES dic_group (id_group) ON DELETE CASCADE
) ENGINE=InnoDB;

CREATE TABLE dat_group_settings (
  id_group INT UNSIGNED NOT NULL,
  s_key VARCHAR(64) NOT NULL,
  s_value VARCHAR(1024) NULL,
  FOREIGN KEY (id_group) REFERENCES dic_group (id_group) ON DELETE CASCADE
) ENGINE=InnoDB;

CREATE TABLE dat_item (
  id_item INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_group INT UNSIGNED NOT NULL,
  s_name VARCHAR(255) NOT NULL,
  s_iecname VARCHAR(255) NOT NULL DEFAULT '',
  addr INT UNSIGNED NOT NULL,
  s_datatype VARCHAR(32) NOT NULL,
  scale_A FLOAT NOT NULL DEFAULT 1,
  scale_B FLOAT NOT NULL DEFAULT 0,
  s_units VARCHAR(32) NULL,
  min FLOAT NOT NULL DEFAULT 0,
  max FLOAT NOT NULL DEFAULT 0,
  trend_s_group VARCHAR(64) NULL,
  trend_s_color VARCHAR(32) NULL,
  trend_line_width DOUBLE NOT NULL DEFAULT 2,
  trend_figure_point INT NOT NULL DEFAULT 0,
  id_algo INT UNSIGNED NULL,
  channel INT NULL,
  create_message SMALLINT NOT NULL DEFAULT 0,
  sclpath VARCHAR(1024) NULL,
  FOREIGN KEY (id_group) REFERENCES dic_group (id_group) ON DELETE CASCADE
) ENGINE=InnoDB;

CREATE TABLE dat_item_block (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_item INT UNSIGNED NOT NULL,
  FOREIGN KEY (id_item) REFERENCES dat_item (id_item) ON DELETE CASCADE
) ENGINE=InnoDB;

CREATE TABLE dat_item_setpoint (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_item INT UNSIGNED NOT NULL,
  type VARCHAR(32) NOT NULL,
  mode VARCHAR(32) NOT NULL,
  is_addr SMALLINT NOT NULL DEFAULT 0,
  activity SMALLINT UNSIGNED NULL,
  value DOUBLE NOT NULL DEFAULT 0,
  activity_all SMALLINT UNSIGNED NULL,
  activity_all_bit SMALLINT UNSIGNED NULL,
  use_setpoint_addr SMALLINT UNSIGNED NULL,
  use_setpoint_value DOUBLE NULL,
  FOREIGN KEY (id_item) REFERENCES dat_item (id_item) ON DELETE CASCADE
) ENGINE=InnoDB;

CREATE TABLE dat_item_settings (
  id_item INT UNSIGNED NOT NULL,
  abs_change DOUBLE NOT NULL DEFAULT 0,
  flag1 INT NULL,
  customxml TEXT NULL,
  FOREIGN KEY (id_item) REFERENCES dat_item (id_item) ON DELETE CASCADE
) ENGINE=InnoDB;

CREATE TABLE complex_signal (
  id_complex_signal INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  function TEXT NULL
) ENGINE=InnoDB;

CREATE TABLE complex_signal_item (
  id_complex_signal INT UNSIGNED NOT NULL,
  id_item INT UNSIGNED NOT NULL,
  related_item_device_key INT UNSIGNED NULL,
  related_item_address INT UNSIGNED NULL,
  variable VARCHAR(64) NULL,
  FOREIGN KEY (id_complex_signal) REFERENCES complex_signal (id_complex_signal) ON DELETE CASCADE,
  FOREIGN KEY (id_item) REFERENCES dat_item (id_item) ON DELETE CASCADE
) ENGINE=InnoDB;

CREATE TABLE dat_measures_online (
  id_item INT UNSIGNED NOT NULL,
  id_device INT UNSIGNED NOT NULL,
  value FLOAT NOT NULL,
  state INT NOT NULL,
  savetime DATETIME NOT NULL,
  updatetime DATETIME NOT NULL,
  PRIMARY KEY (id_item),
  FOREIGN KEY (id_item) REFERENCES dat_item (id_item) ON DELETE CASCADE
) ENGINE=InnoDB;

-- Archive records (type < 65535) and stored setups (type > 65535) of the devices.
CREATE TABLE dat_signals (
  id_device INT UNSIGNED NOT NULL,
  type INT UNSIGNED NOT NULL,
  savetime DATETIME NOT NULL,
  value LONGBLOB NULL,
  archived INT NOT NULL DEFAULT 0,
  INDEX IDX_dat_signals_3 (id_device, type, savetime)
) ENGINE=InnoDB;

CREATE TABLE dat_device_log (
  id_log BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_device INT UNSIGNED NOT NULL,
  data LONGBLOB NOT NULL
) ENGINE=InnoDB;

CREATE TABLE distributed_measure_object (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  phase INT UNSIGNED NOT NULL DEFAULT 0,
  s_name VARCHAR(255) NOT NULL,
  s_description VARCHAR(1024) NULL
) ENGINE=InnoDB;

CREATE TABLE distributed_segment (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_distributed_object INT UNSIGNED NOT NULL,
  id_device INT UNSIGNED NOT NULL,
  device_channel INT UNSIGNED NOT NULL DEFAULT 0,
  s_name VARCHAR(255) NOT NULL,
  segment_start DOUBLE NOT NULL DEFAULT 0,
  segment_end DOUBLE NOT NULL DEFAULT 0,
  `order` INT NOT NULL DEFAULT 0,
  `offset` INT NOT NULL DEFAULT 0,
  settings TEXT NULL,
  FOREIGN KEY (id_distributed_object) REFERENCES distributed_measure_object (id) ON DELETE CASCADE
) ENGINE=InnoDB;

CREATE TABLE distributed_segment_joint (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_segment INT UNSIGNED NOT NULL,
  distance DOUBLE NOT NULL DEFAULT 0,
  s_name VARCHAR(255) NOT NULL,
  joint_type INT UNSIGNED NOT NULL DEFAULT 0,
  width DOUBLE NOT NULL DEFAULT 2,
  FOREIGN KEY (id_segment) REFERENCES distributed_segment (id) ON DELETE CASCADE
) ENGINE=InnoDB;

-- The root group of a group: follows parent_id up to the group without a parent.
DELIMITER //
CREATE FUNCTION fn_getRootGroup(group_id INT UNSIGNED) RETURNS INT UNSIGNED
READS SQL DATA
BEGIN
  DECLARE current_id INT UNSIGNED DEFAULT group_id;
  DECLARE parent INT UNSIGNED;
  LOOP
    SET parent = (SELECT parent_id FROM dic_group WHERE id_group = current_id);
    IF parent IS NULL THEN
      RETURN current_id;
    END IF;
    SET current_id = parent;
  END LOOP;
END //
DELIMITER ;
