-- Données de l'exemple : le client du bordereau et un enregistrement précédent du produit CT.
-- À exécuter après src/Database/sytabex_api.sql.

INSERT INTO dbo.users (username, client_name) VALUES ('LevageDemo', 'LevageDemo');

INSERT INTO dbo.produits (
    designation, observations, chemin, type_id, nom_fichier, user_id, num_bl, contact,
    reperage_ct, ancien_reperage, reperage_ce, nombre_brin, longueur_utile, accessoires,
    coef_securite, diametre, cmu_ensemble_brins, reglage, couleur, largeur_sangle,
    charge_traction, date_limite_controle, date_creation, AllTextCertificat, CMU, CodeArticle, DateHarn
)
SELECT 'Elingue plate 2 t, contrôle 2025', 'RAS', 'Z:\CERTIFICATS\LES-CERTIFICATS\2025\LevageDemo\BL 4100', t.type_id,
    'LevageDemo_BL 4100_Le 14-03-2025_CT B2002', u.user_id, '4100', 'Atelier Nord',
    'B2002', 'B1990', '', '1', '3', 'Boucles', '7', '', '', '', 'Vert', '60',
    '3000', '14/03/2026', '14/03/2025', '', '2000', 'CTEP2T', ''
FROM dbo.[type] t, dbo.users u
WHERE t.[type] = 'CTEP' AND u.username = 'LevageDemo';
