-- Base sytabex_api : les tables et colonnes que lit et écrit le programme.
-- T-SQL pour SQL Server, une instruction par point-virgule, sans GO.

CREATE TABLE dbo.users (
    user_id INT IDENTITY(1,1) PRIMARY KEY,
    username NVARCHAR(MAX),
    client_name NVARCHAR(MAX)
);

CREATE TABLE dbo.[type] (
    type_id INT IDENTITY(1,1) PRIMARY KEY,
    [type] NVARCHAR(MAX)
);

-- L'ordre fixe les identifiants : 15 CEGENERAL, 16 CTGENERAL, 17 CTCEKMAN, 18 CECEKMAN.
INSERT INTO dbo.[type] ([type]) VALUES ('CTELCH'), ('CEELCH'), ('CTEP'), ('CEEP'), ('CTER'), ('CEER'), ('CEELCAB'), ('CTELCAB'), ('CEHARN'), ('CTHARN'), ('CECABLE'), ('CTCABLE'), ('CEPINCE'), ('CTPINCE'), ('CEGENERAL'), ('CTGENERAL'), ('CTCEKMAN'), ('CECEKMAN');

CREATE TABLE dbo.produits (
    produit_id INT IDENTITY(1,1) PRIMARY KEY,
    designation NVARCHAR(MAX),
    observations NVARCHAR(MAX),
    chemin NVARCHAR(MAX),
    type_id INT,
    nom_fichier NVARCHAR(MAX),
    user_id INT,
    num_bl NVARCHAR(MAX),
    contact NVARCHAR(MAX),
    reperage_ct NVARCHAR(MAX),
    ancien_reperage NVARCHAR(MAX),
    reperage_ce NVARCHAR(MAX),
    nombre_brin NVARCHAR(MAX),
    longueur_utile NVARCHAR(MAX),
    accessoires NVARCHAR(MAX),
    coef_securite NVARCHAR(MAX),
    diametre NVARCHAR(MAX),
    cmu_ensemble_brins NVARCHAR(MAX),
    reglage NVARCHAR(MAX),
    couleur NVARCHAR(MAX),
    largeur_sangle NVARCHAR(MAX),
    charge_traction NVARCHAR(MAX),
    date_limite_controle NVARCHAR(MAX),
    date_creation NVARCHAR(MAX),
    AllTextCertificat NVARCHAR(MAX),
    CMU NVARCHAR(MAX),
    CodeArticle NVARCHAR(MAX),
    DateHarn NVARCHAR(MAX)
);

CREATE TABLE dbo.produit_cable (
    produit_cable_id INT IDENTITY(1,1) PRIMARY KEY,
    designation NVARCHAR(MAX),
    diametre NVARCHAR(MAX),
    composition NVARCHAR(MAX),
    type NVARCHAR(MAX),
    cable_croise NVARCHAR(MAX),
    nuance_fils NVARCHAR(MAX),
    nombre_longueurs NVARCHAR(MAX),
    longueur NVARCHAR(MAX),
    charge_rupture_minimale NVARCHAR(MAX),
    coef_securite NVARCHAR(MAX),
    user_id INT,
    chemin NVARCHAR(MAX),
    type_id INT,
    num_bl NVARCHAR(MAX),
    contact NVARCHAR(MAX),
    date_creation NVARCHAR(MAX),
    Nom_Fichier NVARCHAR(MAX),
    CodeArticle NVARCHAR(MAX)
);
