-- ZaltaLio database: load into an empty database, e.g.
--   mysql -u root -p zaltalio < schema.sql
-- The server needs lower_case_table_names=1 and a sql_mode without STRICT_TRANS_TABLES
-- and ONLY_FULL_GROUP_BY (e.g. NO_ENGINE_SUBSTITUTION); see README.md.

ALTER DATABASE CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;

CREATE TABLE categories (
  category_id INT AUTO_INCREMENT PRIMARY KEY,
  category_name VARCHAR(255) NOT NULL
) ENGINE=InnoDB;

CREATE TABLE units (
  unit_id INT AUTO_INCREMENT PRIMARY KEY,
  unit_name VARCHAR(100) NOT NULL
) ENGINE=InnoDB;

CREATE TABLE suppliers (
  supplier_id INT AUTO_INCREMENT PRIMARY KEY,
  supplier_name VARCHAR(255) NOT NULL,
  contact_number VARCHAR(50),
  address VARCHAR(500)
) ENGINE=InnoDB;

CREATE TABLE customers (
  customer_id INT AUTO_INCREMENT PRIMARY KEY,
  customer_name VARCHAR(255) NOT NULL,
  customer_phone VARCHAR(50),
  customer_address VARCHAR(500),
  customer_credit DECIMAL(18,2) NOT NULL DEFAULT 0,
  preferred_price TINYINT NOT NULL DEFAULT 0
) ENGINE=InnoDB;

-- Passwords are stored as the lowercase hex SHA-256 of the password; role is 'admin' or 'cashier'.
CREATE TABLE users (
  user_id INT AUTO_INCREMENT PRIMARY KEY,
  username VARCHAR(100) NOT NULL UNIQUE,
  password_hash CHAR(64) NOT NULL,
  role VARCHAR(20) NOT NULL DEFAULT 'cashier'
) ENGINE=InnoDB;

-- Keep the column order: FormCartAddService reads SELECT * by position.
CREATE TABLE products (
  product_id INT AUTO_INCREMENT PRIMARY KEY,
  product_code VARCHAR(100),
  name VARCHAR(255) NOT NULL,
  price DECIMAL(18,2) NOT NULL DEFAULT 0,
  w_price DECIMAL(18,2) NOT NULL DEFAULT 0,
  w2_price DECIMAL(18,2) NOT NULL DEFAULT 0,
  unit_id INT,
  category_id INT,
  type VARCHAR(20) NOT NULL DEFAULT 'product',
  KEY (product_code),
  FOREIGN KEY (unit_id) REFERENCES units (unit_id),
  FOREIGN KEY (category_id) REFERENCES categories (category_id)
) ENGINE=InnoDB;

-- One row per product and unit, kept by the triggers below; no unique key (FrmPurchaseDetail merges units).
CREATE TABLE inventory (
  inventory_id INT AUTO_INCREMENT PRIMARY KEY,
  product_id INT NOT NULL,
  quantity DECIMAL(18,2) NOT NULL DEFAULT 0,
  unit_id INT,
  expiry_date DATE,
  warning_days INT,
  KEY (product_id, unit_id)
) ENGINE=InnoDB;

-- One from_unit holds conversion_rate to_units; prices are per from_unit.
CREATE TABLE unitconversions (
  conversion_id INT AUTO_INCREMENT PRIMARY KEY,
  product_id INT NOT NULL,
  from_unit_id INT NOT NULL,
  to_unit_id INT NOT NULL,
  conversion_rate DECIMAL(18,4) NOT NULL DEFAULT 1,
  unit_price DECIMAL(18,2) NOT NULL DEFAULT 0,
  unit_wprice DECIMAL(18,2) NOT NULL DEFAULT 0,
  unit_w2price DECIMAL(18,2) NOT NULL DEFAULT 0,
  UNIQUE (product_id, from_unit_id)
) ENGINE=InnoDB;

CREATE TABLE purchaseorders (
  purchase_order_id INT AUTO_INCREMENT PRIMARY KEY,
  purchase_code VARCHAR(20) UNIQUE,
  supplier_id INT,
  order_date DATE,
  status VARCHAR(20) NOT NULL DEFAULT 'Pending',
  remaining_balance DECIMAL(18,2) NOT NULL DEFAULT 0,
  KEY (supplier_id)
) ENGINE=InnoDB;

CREATE TABLE purchaseorderitems (
  purchase_order_item_id INT AUTO_INCREMENT PRIMARY KEY,
  purchase_order_id INT NOT NULL,
  product_id INT NOT NULL,
  quantity DECIMAL(18,2) NOT NULL DEFAULT 0,
  unit_id INT,
  unit_price DECIMAL(18,2) NOT NULL DEFAULT 0,
  expiry_date DATE,
  KEY (purchase_order_id),
  KEY (product_id, unit_id)
) ENGINE=InnoDB;

-- purchase_order_id NULL: a payment not tied to an order.
CREATE TABLE supplierpayments (
  payment_id INT AUTO_INCREMENT PRIMARY KEY,
  supplier_id INT,
  purchase_order_id INT UNIQUE,
  payment_amount DECIMAL(18,2) NOT NULL DEFAULT 0,
  payment_date DATE,
  KEY (supplier_id)
) ENGINE=InnoDB;

CREATE TABLE purchasereturns (
  return_id INT AUTO_INCREMENT PRIMARY KEY,
  product_id INT,
  quantity DECIMAL(18,2) NOT NULL DEFAULT 0,
  unit_id INT,
  reason_of_return VARCHAR(255),
  return_date DATE,
  KEY (product_id)
) ENGINE=InnoDB;

CREATE TABLE sales (
  sale_id INT AUTO_INCREMENT PRIMARY KEY,
  sale_code VARCHAR(20) UNIQUE,
  user_id INT,
  customer_id INT,
  total_amount DECIMAL(18,2) NOT NULL DEFAULT 0,
  sale_date DATETIME,
  payment_type VARCHAR(50),
  status VARCHAR(20),
  is_migrated TINYINT NOT NULL DEFAULT 0,
  KEY (customer_id),
  KEY (sale_date)
) ENGINE=InnoDB;

CREATE TABLE saleitems (
  sale_item_id INT AUTO_INCREMENT PRIMARY KEY,
  sale_id INT NOT NULL,
  product_id INT NOT NULL,
  quantity DECIMAL(18,2) NOT NULL DEFAULT 0,
  unit_id INT,
  purchase_price DECIMAL(18,2) NOT NULL DEFAULT 0,
  price DECIMAL(18,2) NOT NULL DEFAULT 0,
  KEY (sale_id),
  KEY (product_id)
) ENGINE=InnoDB;

CREATE TABLE focsales (
  focsale_id INT AUTO_INCREMENT PRIMARY KEY,
  sale_id INT NOT NULL,
  product_id INT NOT NULL,
  quantity DECIMAL(18,2) NOT NULL DEFAULT 0,
  unit_id INT,
  purchase_price DECIMAL(18,2) NOT NULL DEFAULT 0,
  KEY (sale_id),
  KEY (product_id)
) ENGINE=InnoDB;

CREATE TABLE customparameters (
  parameter_id INT AUTO_INCREMENT PRIMARY KEY,
  sale_id INT NOT NULL,
  product_id INT,
  parameter_body VARCHAR(1000),
  KEY (sale_id)
) ENGINE=InnoDB;

CREATE TABLE discountfees (
  discount_id INT AUTO_INCREMENT PRIMARY KEY,
  sale_id INT NOT NULL,
  discount_value DECIMAL(18,2) NOT NULL DEFAULT 0,
  KEY (sale_id)
) ENGINE=InnoDB;

CREATE TABLE servicefees (
  service_id INT AUTO_INCREMENT PRIMARY KEY,
  sale_id INT NOT NULL,
  service_value DECIMAL(18,2) NOT NULL DEFAULT 0,
  KEY (sale_id)
) ENGINE=InnoDB;

CREATE TABLE customerpayments (
  payment_id INT AUTO_INCREMENT PRIMARY KEY,
  customer_id INT,
  sale_id INT,
  payment_amount DECIMAL(18,2) NOT NULL DEFAULT 0,
  payment_date DATE,
  payment_comment VARCHAR(500),
  KEY (customer_id),
  KEY (sale_id)
) ENGINE=InnoDB;

CREATE TABLE salereturns (
  return_id INT AUTO_INCREMENT PRIMARY KEY,
  sale_id INT,
  product_id INT,
  quantity DECIMAL(18,2) NOT NULL DEFAULT 0,
  unit_id INT,
  reason_of_return VARCHAR(255),
  return_date DATE,
  KEY (sale_id)
) ENGINE=InnoDB;

CREATE TABLE removedproducts (
  remove_id INT AUTO_INCREMENT PRIMARY KEY,
  product_id INT,
  quantity DECIMAL(18,2) NOT NULL DEFAULT 0,
  unit_id INT,
  reason_of_remove VARCHAR(255),
  remove_date DATE,
  KEY (product_id)
) ENGINE=InnoDB;

CREATE TABLE expenses (
  expense_id INT AUTO_INCREMENT PRIMARY KEY,
  expense_date DATE,
  expense_name VARCHAR(255),
  expense_amount DECIMAL(18,2) NOT NULL DEFAULT 0,
  remarks VARCHAR(500)
) ENGINE=InnoDB;

-- Stock within its warning days of expiry.
CREATE VIEW productsnearexpiry AS
SELECT i.inventory_id, i.product_id, p.name AS product_name, i.quantity, i.unit_id, i.expiry_date, i.warning_days
FROM inventory i JOIN products p ON p.product_id = i.product_id
WHERE i.quantity > 0 AND i.expiry_date <= CURDATE() + INTERVAL COALESCE(i.warning_days, 0) DAY;

-- Default account admin / admin.
INSERT INTO users (username, password_hash, role) VALUES ('admin', SHA2('admin', 256), 'admin');

DELIMITER $$

-- Moves the stock row of a product and unit by qty, making the row when missing.
CREATE PROCEDURE move_stock(IN pid INT, IN uid INT, IN qty DECIMAL(18,2))
BEGIN
  IF EXISTS (SELECT 1 FROM inventory WHERE product_id = pid AND unit_id = uid) THEN
    UPDATE inventory SET quantity = quantity + qty WHERE product_id = pid AND unit_id = uid ORDER BY inventory_id LIMIT 1;
  ELSE
    INSERT INTO inventory (product_id, unit_id, quantity) VALUES (pid, uid, qty);
  END IF;
END$$

-- Codes the code never writes: the new id zero-padded to 8 characters.
CREATE TRIGGER sales_code BEFORE INSERT ON sales FOR EACH ROW
BEGIN
  IF NEW.sale_code IS NULL OR NEW.sale_code = '' THEN
    SET NEW.sale_code = LPAD((SELECT COALESCE(MAX(sale_id), 0) + 1 FROM sales), 8, '0');
  END IF;
END$$

CREATE TRIGGER purchaseorders_code BEFORE INSERT ON purchaseorders FOR EACH ROW
BEGIN
  IF NEW.purchase_code IS NULL OR NEW.purchase_code = '' THEN
    SET NEW.purchase_code = LPAD((SELECT COALESCE(MAX(purchase_order_id), 0) + 1 FROM purchaseorders), 8, '0');
  END IF;
END$$

-- Purchases add stock; a purchase return (lower item quantity) moves it by the difference.
CREATE TRIGGER purchaseorderitems_stock AFTER INSERT ON purchaseorderitems FOR EACH ROW
BEGIN
  CALL move_stock(NEW.product_id, NEW.unit_id, NEW.quantity);
END$$

CREATE TRIGGER purchaseorderitems_return AFTER UPDATE ON purchaseorderitems FOR EACH ROW
BEGIN
  IF NEW.quantity <> OLD.quantity THEN
    CALL move_stock(NEW.product_id, NEW.unit_id, NEW.quantity - OLD.quantity);
  END IF;
END$$

-- Sold and free items of products (not services) leave the stock. Returns move stock in the code.
CREATE TRIGGER saleitems_stock AFTER INSERT ON saleitems FOR EACH ROW
BEGIN
  IF (SELECT type FROM products WHERE product_id = NEW.product_id) = 'product' THEN
    CALL move_stock(NEW.product_id, NEW.unit_id, -NEW.quantity);
  END IF;
END$$

CREATE TRIGGER focsales_stock AFTER INSERT ON focsales FOR EACH ROW
BEGIN
  IF (SELECT type FROM products WHERE product_id = NEW.product_id) = 'product' THEN
    CALL move_stock(NEW.product_id, NEW.unit_id, -NEW.quantity);
  END IF;
END$$

DELIMITER ;
