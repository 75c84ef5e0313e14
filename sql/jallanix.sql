-- Schema of the connectionString database (JallaNix: pending documents, payers, condominiums).
CREATE TABLE IF NOT EXISTS licenca (
  id INT NOT NULL PRIMARY KEY,
  nome VARCHAR(200) NOT NULL,
  morada TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS condominio (
  codcondominio VARCHAR(20) NOT NULL PRIMARY KEY,
  nome VARCHAR(200) NOT NULL,
  morada TEXT NOT NULL,
  ncontribuinte VARCHAR(20) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS conta (
  codconta INT NOT NULL PRIMARY KEY,
  nib VARCHAR(30) NOT NULL,
  banco VARCHAR(100) NOT NULL
);

CREATE TABLE IF NOT EXISTS contacondominio (
  codcondominio VARCHAR(20) NOT NULL,
  codconta INT NOT NULL,
  contaprincipal TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (codcondominio, codconta)
);

CREATE TABLE IF NOT EXISTS procurador (
  codprocurador VARCHAR(20) NOT NULL PRIMARY KEY,
  nome VARCHAR(200) NOT NULL DEFAULT '',
  morada TEXT NOT NULL,
  email VARCHAR(200) NOT NULL DEFAULT '',
  email1 VARCHAR(200) NOT NULL DEFAULT '',
  email2 VARCHAR(200) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS pagador (
  codpagador VARCHAR(20) NOT NULL PRIMARY KEY,
  nome VARCHAR(200) NOT NULL,
  ncontribuinte VARCHAR(20) NOT NULL DEFAULT '',
  obs TEXT NOT NULL,
  conjuge VARCHAR(200) NOT NULL DEFAULT '',
  ncontribuinteconjuge VARCHAR(20) NOT NULL DEFAULT '',
  morada TEXT NOT NULL,
  moradafact TEXT NOT NULL,
  email VARCHAR(200) NOT NULL DEFAULT '',
  email1 VARCHAR(200) NOT NULL DEFAULT '',
  email2 VARCHAR(200) NOT NULL DEFAULT '',
  codprocurador VARCHAR(20) NULL
);

CREATE TABLE IF NOT EXISTS modelo (
  id INT NOT NULL PRIMARY KEY,
  assunto VARCHAR(200) NOT NULL,
  template TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS textos (
  id INT NOT NULL PRIMARY KEY,
  codigo VARCHAR(50) NOT NULL,
  texto TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS modelo2textoscustom (
  modelo_id INT NOT NULL,
  textos_id INT NOT NULL,
  PRIMARY KEY (modelo_id, textos_id)
);

CREATE TABLE IF NOT EXISTS pendentes (
  id VARCHAR(20) NOT NULL PRIMARY KEY,
  datainicio DATETIME NOT NULL,
  datafim DATETIME NULL,
  tipooperacao VARCHAR(4) NOT NULL,
  estado VARCHAR(3) NOT NULL,
  condominio VARCHAR(20) NOT NULL,
  message TEXT NULL
);

CREATE TABLE IF NOT EXISTS processamentopdf (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  pendenteid VARCHAR(20) NOT NULL,
  condominio VARCHAR(20) NOT NULL,
  pagador VARCHAR(20) NOT NULL,
  modeloid INT NOT NULL,
  status INT NOT NULL DEFAULT 0,
  datacarta DATETIME NOT NULL,
  localizacao VARCHAR(200) NOT NULL DEFAULT '',
  envioemail TINYINT(1) NOT NULL DEFAULT 0,
  enviocarta TINYINT(1) NOT NULL DEFAULT 0,
  enviocartar TINYINT(1) NOT NULL DEFAULT 0,
  enviocartarar TINYINT(1) NOT NULL DEFAULT 0,
  enviocartararc TINYINT(1) NOT NULL DEFAULT 0,
  incluidebitos TINYINT(1) NOT NULL DEFAULT 0,
  debstart DATETIME NOT NULL,
  debend DATETIME NOT NULL,
  codigoregisto VARCHAR(50) NULL,
  ata VARCHAR(50) NULL,
  valor1 VARCHAR(200) NULL,
  startdate DATETIME NOT NULL,
  enddate DATETIME NULL
);

CREATE TABLE IF NOT EXISTS historico (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  pendenteid VARCHAR(20) NOT NULL,
  startdate DATETIME NULL,
  enddate DATETIME NULL,
  status INT NULL,
  condominio VARCHAR(20) NULL,
  pagador VARCHAR(20) NULL,
  datacarta DATETIME NULL,
  envioemail TINYINT(1) NULL,
  enviocarta TINYINT(1) NULL,
  enviocartar TINYINT(1) NULL,
  enviocartarar TINYINT(1) NULL,
  enviocartararc TINYINT(1) NULL,
  incluidebitos TINYINT(1) NULL,
  localizacao VARCHAR(200) NULL,
  debstart DATETIME NULL,
  debend DATETIME NULL,
  modeloid INT NULL,
  codigoRegisto VARCHAR(50) NULL,
  ata VARCHAR(50) NULL,
  valor1 VARCHAR(200) NULL,
  femail VARCHAR(500) NULL,
  fcarta VARCHAR(500) NULL,
  fcartar VARCHAR(500) NULL,
  fcartarar VARCHAR(500) NULL,
  fcartararc VARCHAR(500) NULL
);
