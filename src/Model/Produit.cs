/*
 * Produit is a flat record of product and certificate fields, all strings apart from the integer
 * id and the object NoticeUtilisation, filled from SQL Server rows and written back.
 * ObtenirProduitsCTParReperageEtType is the entry point: it turns a type name into a type_id, then
 * routes to the produit_cable lookup or to one of three reperage queries on produits. When nothing
 * is found it retries id 17 as 16 and 18 as 15. MettreAJourProduit writes the fields back to
 * produits by produit_id. Every query runs on a caller-supplied SqlConnection that must already be
 * open, and each reader is disposed before the next command runs.
 */
using Microsoft.Windows.Themes;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;


namespace WPFControleSytabex.Model
{
    public class Produit
    {
        /// <summary>
        /// This is the key in MettreAJourProduit's WHERE clause; rows read from produit_cable put
        /// produit_cable_id here instead.
        /// </summary>
        public int ProduitId { get; set; }
        public string Designation { get; set; }
        public string Observations { get; set; }
        public string Chemin { get; set; }
        public string TypeId { get; set; }
        public string NomFichier { get; set; }
        public string UserId { get; set; }
        public string NumBl { get; set; }
        public string Contact { get; set; }
        public string ReperageCt { get; set; }
        public string AncienReperage { get; set; }
        public string ReperageCe { get; set; }
        public string NombreBrin { get; set; }
        public string LongueurUtile { get; set; }
        public string Accessoires { get; set; }
        public string CoefSecurite { get; set; }
        public string Diametre { get; set; }
        public string CmuEnsembleBrins { get; set; }
        public string Reglage { get; set; }
        public string Couleur { get; set; }
        public string LargeurSangle { get; set; }
        public string ChargeTraction { get; set; }
        public string DateLimiteControle { get; set; }
        public string DateCreation { get; set; }
        public string AllTextCertificat { get; set; }
        public string CMU { get; set; }
        public string Composition { get; set; }
        public string CableCroise { get; set; }
        public string NombreLongueurs { get; set; }
        public string ChargeRuptureMinimale { get; set; }
        public string TypeCable { get; set; }
        public string NuanceFils { get; set; }
        /// <summary>
        /// No read query in this class fills NoticeUtilisation and MettreAJourProduit does not
        /// write it, so it only travels through the constructor and Clone.
        /// </summary>
        public object NoticeUtilisation { get; set; }
        public string DateHarn { get; set; }
        /// <summary>
        /// Used by Clone's object initializer.
        /// </summary>
        public Produit() { }
        /// <summary>
        /// The readers call this positionally with 34 arguments, so argument order must match the
        /// parameter list exactly. Swapping two string arguments still compiles and silently puts
        /// values into the wrong fields.
        /// </summary>
        public Produit(int produitId, string designation, string observations, string chemin, string typeId, string nomFichier, string userId, string numBl, string contact, string reperageCt, string ancienReperage, string reperageCe, string nombreBrin, string longueurUtile, string accessoires, string coefSecurite, string diametre, string cmuEnsembleBrins, string reglage, string couleur, string largeurSangle, string chargeTraction, string dateLimiteControle, string dateCreation, string allTextCertificat, string cmu, string composition, string cableCroise, string nombreLongueurs, string chargeRuptureMinimale, string typeCable, string nuanceFils, object noticeUtilisation, string dateHarn)
        {
            ProduitId = produitId;
            Designation = designation;
            Observations = observations;
            Chemin = chemin;
            TypeId = typeId;
            NomFichier = nomFichier;
            UserId = userId;
            NumBl = numBl;
            Contact = contact;
            ReperageCt = reperageCt;
            AncienReperage = ancienReperage;
            ReperageCe = reperageCe;
            NombreBrin = nombreBrin;
            LongueurUtile = longueurUtile;
            Accessoires = accessoires;
            CoefSecurite = coefSecurite;
            Diametre = diametre;
            CmuEnsembleBrins = cmuEnsembleBrins;
            Reglage = reglage;
            Couleur = couleur;
            LargeurSangle = largeurSangle;
            ChargeTraction = chargeTraction;
            DateLimiteControle = dateLimiteControle;
            DateCreation = dateCreation;
            AllTextCertificat = allTextCertificat;
            CMU = cmu;
            Composition = composition;
            CableCroise = cableCroise;
            NombreLongueurs = nombreLongueurs;
            ChargeRuptureMinimale = chargeRuptureMinimale;
            TypeCable = typeCable;
            NuanceFils = nuanceFils;
            NoticeUtilisation = noticeUtilisation;
            DateHarn = dateHarn;
        }

        /// <summary>
        /// Returns the user's products whose reperage matches under the given type. A reperage of
        /// "cable" in any case goes to the produit_cable lookup by codeArticle. Otherwise a type
        /// starting with "CT" or "CE" picks the matching query, and any other type uses the generic
        /// one. An empty list, never null, comes back when nothing matches.
        /// </summary>
        public List<Produit> ObtenirProduitsCTParReperageEtType(string type, int userid, string ancienReperage, string reperage, SqlConnection connection, string codeArticle)
        {
            List<Produit> produits = new List<Produit>();
            // This can return null when the type is unknown. The queries then bind a SQL NULL type
            // id (a plain null would be refused as a missing parameter), so none of them match and
            // the method returns an empty list.
            string typeId = ObtenirTypeIdParType(type, connection);

            // This test comes before the type prefix check, so "cable" takes the cable route
            // whatever the type is, and codeArticle is only used on this route.
            if (string.Equals(reperage, "cable", StringComparison.OrdinalIgnoreCase))
            {
                produits.AddRange(ObtenirProduitsCable(typeId, codeArticle, connection, userid));
                return produits;
            }
           
            // StartsWith(string) is case-sensitive and culture-sensitive, so a type such as
            // "ct..." falls through to the generic branch. The CT, CE and generic queries
            // currently hold the same SQL, so editing one of them does not change the other two.
            if (type.StartsWith("CT"))
            {
                produits.AddRange(ObtenirProduitsParReperageEtTypeIdCT(typeId, reperage, connection, userid));

                // The fallback is tried only when the first query found nothing, and typeId cannot
                // be both "17" and "18", so at most one retry runs. For example, typeId "18" with
                // no rows reruns with "15"; if that finds two rows, the method returns those two.
                // The comparison is on the string form returned by ObtenirTypeIdParType.
                if (produits.Count == 0 && typeId == "17")
                {
                    produits.AddRange(ObtenirProduitsParReperageEtTypeIdCT("16", reperage, connection, userid));
                }

                if (produits.Count == 0 && typeId == "18")
                {

                    produits.AddRange(ObtenirProduitsParReperageEtTypeIdCT("15", reperage, connection, userid));
                }

            }
            else if (type.StartsWith("CE"))
            {
                // Same retry rule as the CT branch: 17 falls back to 16 and 18 to 15, only when
                // the list is still empty.
                produits.AddRange(ObtenirProduitsParReperageEtTypeIdCE(typeId, reperage, connection, userid));

                if (produits.Count == 0 && typeId == "17")
                {
                    produits.AddRange(ObtenirProduitsParReperageEtTypeIdCE("16", reperage, connection, userid));
                }

                if (produits.Count == 0 && typeId == "18")
                {
                    produits.AddRange(ObtenirProduitsParReperageEtTypeIdCE("15", reperage, connection, userid));
                }

            }
            else
            {
                // Generic branch for types starting with neither "CT" nor "CE", with the same
                // 17→16 and 18→15 retry.
                produits.AddRange(ObtenirProduitsParReperageEtTypeId(typeId, reperage, connection, userid));

                if (produits.Count == 0 && typeId == "17")
                {
                    produits.AddRange(ObtenirProduitsParReperageEtTypeId("16", reperage, connection, userid));
                }

                if (produits.Count == 0 && typeId == "18")
                {
                    produits.AddRange(ObtenirProduitsParReperageEtTypeId("15", reperage, connection, userid));
                }
            }


            return produits;
        }
        /// <summary>
        /// A shallow copy made with the parameterless constructor. Strings are immutable, so the
        /// copy's text fields can be changed independently, but NoticeUtilisation is an object
        /// reference and is shared with the original.
        /// </summary>
        public Produit Clone()
        {
            return new Produit
            {
                ProduitId = this.ProduitId,
                Designation = this.Designation,
                Observations = this.Observations,
                Chemin = this.Chemin,
                TypeId = this.TypeId,
                NomFichier = this.NomFichier,
                UserId = this.UserId,
                NumBl = this.NumBl,
                Contact = this.Contact,
                ReperageCt = this.ReperageCt,
                AncienReperage = this.AncienReperage,
                ReperageCe = this.ReperageCe,
                NombreBrin = this.NombreBrin,
                LongueurUtile = this.LongueurUtile,
                Accessoires = this.Accessoires,
                CoefSecurite = this.CoefSecurite,
                Diametre = this.Diametre,
                CmuEnsembleBrins = this.CmuEnsembleBrins,
                Reglage = this.Reglage,
                Couleur = this.Couleur,
                LargeurSangle = this.LargeurSangle,
                ChargeTraction = this.ChargeTraction,
                DateLimiteControle = this.DateLimiteControle,
                DateCreation = this.DateCreation,
                AllTextCertificat = this.AllTextCertificat,
                CMU = this.CMU,
                Composition = this.Composition,
                CableCroise = this.CableCroise,
                NombreLongueurs = this.NombreLongueurs,
                ChargeRuptureMinimale = this.ChargeRuptureMinimale,
                TypeCable = this.TypeCable,
                NuanceFils = this.NuanceFils,
                NoticeUtilisation = this.NoticeUtilisation,
                DateHarn = this.DateHarn
            };
        }

        /// <summary>
        /// The first query matches type, user and CodeArticle. If it returns no rows, a second
        /// query drops the CodeArticle filter and returns every cable of that type for the user.
        /// For example, an unknown code with three cables of the type on file yields those three.
        /// Fields that produit_cable does not supply are left null.
        /// </summary>
        private List<Produit> ObtenirProduitsCable(string typeId, string codeArticle, SqlConnection connection, int userid)
        {
            List<Produit> produits = new List<Produit>();

            using (SqlCommand command = new SqlCommand(
                @"SELECT * 
                     FROM produit_cable
                     WHERE type_id = @type_id 
                     AND user_id = @userid
                     AND CodeArticle = @codeArticle", connection))
            {
                command.Parameters.AddWithValue("@type_id", typeId ?? (object)DBNull.Value);
                command.Parameters.AddWithValue("@codeArticle", codeArticle);
                command.Parameters.AddWithValue("@userid", userid);

                // The reader is disposed before the second query runs, which is required because a
                // SqlConnection allows only one open reader at a time unless MARS is enabled.
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                       // The reader indexer gives DBNull.Value for a SQL NULL, and its ToString is
                       // an empty string, so NULL columns become "". Column longueur fills
                       // LongueurUtile and column type fills TypeCable. The (int) cast throws if
                       // produit_cable_id is NULL or not an int column, and an absent column name
                       // throws IndexOutOfRangeException.
                       produits.Add(new Produit(
                            (int)reader["produit_cable_id"],
                            reader["designation"]?.ToString() ?? string.Empty,
                            null, // Observations
                            reader["chemin"]?.ToString() ?? string.Empty,
                            reader["type_id"]?.ToString() ?? string.Empty,
                            reader["Nom_Fichier"]?.ToString() ?? string.Empty,
                            reader["user_id"]?.ToString() ?? string.Empty,
                            reader["num_bl"]?.ToString() ?? string.Empty,
                            reader["contact"]?.ToString() ?? string.Empty,
                            null, // ReperageCt
                            null, // AncienReperage
                            null, // ReperageCe
                            null, // NombreBrin
                            reader["longueur"]?.ToString() ?? string.Empty,
                            null, // Accessoires
                            reader["coef_securite"]?.ToString() ?? string.Empty,
                            reader["diametre"]?.ToString() ?? string.Empty,
                            null, // CmuEnsembleBrins
                            null, // Reglage
                            null, // Couleur
                            null, // LargeurSangle
                            null, // ChargeTraction
                            null, // DateLimiteControle
                            reader["date_creation"]?.ToString() ?? string.Empty,
                            null, // AllTextCertificat
                            null, // CMU
                            reader["composition"]?.ToString() ?? string.Empty,
                            reader["cable_croise"]?.ToString() ?? string.Empty,
                            reader["nombre_longueurs"]?.ToString() ?? string.Empty,
                            reader["charge_rupture_minimale"]?.ToString() ?? string.Empty,
                            reader["type"]?.ToString() ?? string.Empty,
                            reader["nuance_fils"]?.ToString() ?? string.Empty,
                            null, // NoticeUtilisation
                            null  // DateHarn
                        ));
                    }
                }

            }
            // Fallback for no CodeArticle match: same type and user, any article.
            if (produits.Count == 0)
            {
                using (SqlCommand command = new SqlCommand(
                @"SELECT * 
                     FROM produit_cable
                     WHERE type_id = @type_id 
                     AND user_id = @userid", connection))
                {
                    command.Parameters.AddWithValue("@type_id", typeId ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@userid", userid);

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Same column-to-field mapping as the first query, including longueur
                            // → LongueurUtile and type → TypeCable.
                            produits.Add(new Produit(
                                (int)reader["produit_cable_id"],
                                reader["designation"]?.ToString() ?? string.Empty,
                                null, // Observations
                                reader["chemin"]?.ToString() ?? string.Empty,
                                reader["type_id"]?.ToString() ?? string.Empty,
                                reader["Nom_Fichier"]?.ToString() ?? string.Empty,
                                reader["user_id"]?.ToString() ?? string.Empty,
                                reader["num_bl"]?.ToString() ?? string.Empty,
                                reader["contact"]?.ToString() ?? string.Empty,
                                null, // ReperageCt
                                null, // AncienReperage
                                null, // ReperageCe
                                null, // NombreBrin
                                reader["longueur"]?.ToString() ?? string.Empty,
                                null, // Accessoires
                                reader["coef_securite"]?.ToString() ?? string.Empty,
                                reader["diametre"]?.ToString() ?? string.Empty,
                                null, // CmuEnsembleBrins
                                null, // Reglage
                                null, // Couleur
                                null, // LargeurSangle
                                null, // ChargeTraction
                                null, // DateLimiteControle
                                reader["date_creation"]?.ToString() ?? string.Empty,
                                null, // AllTextCertificat
                                null, // CMU
                                reader["composition"]?.ToString() ?? string.Empty,
                                reader["cable_croise"]?.ToString() ?? string.Empty,
                                reader["nombre_longueurs"]?.ToString() ?? string.Empty,
                                reader["charge_rupture_minimale"]?.ToString() ?? string.Empty,
                                reader["type"]?.ToString() ?? string.Empty,
                                reader["nuance_fils"]?.ToString() ?? string.Empty,
                                null, // NoticeUtilisation
                                null  // DateHarn
                            ));
                        }
                    }

                }
            }

            return produits;
        }

        /// <summary>
        /// Cuts a reperage range down to its first element. If the text contains "à", it returns
        /// the trimmed part before the first "à"; otherwise, if it contains "+", it returns the
        /// part before the first "+". For example, "A12 à A20" gives "A12", "B3+B4" gives "B3", and
        /// "X+Y à Z" gives "X+Y" because "à" is tested first. When that part is empty, as with
        /// "à5", or neither character is present, the input comes back unchanged. A null reperage
        /// throws at Contains.
        /// </summary>
        private string controleReperage(string reperage)
        {
            string retour = string.Empty;
            if (reperage.Contains("à") || reperage.Contains("+"))
            {
                if (reperage.Contains("à"))
                {
                    string[] result = reperage.Split('à');
                    if (result.Length > 0)
                    {
                        retour = result[0].Trim(); // Trimming spaces for cleanliness
                    }
                }
                else
                {
                    string[] result = reperage.Split('+');
                    if (result.Length > 0)
                    {
                        retour = result[0].Trim(); // Trimming spaces for cleanliness
                    }
                }
            }

            if (!string.IsNullOrEmpty(retour))
            {
                return retour;
            }
            return reperage;
        }

        /// <summary>
        /// Matches reperage exactly against any of reperage_ct, reperage_ce or ancien_reperage,
        /// each cast to NVARCHAR(MAX) before comparing. A row matching several columns is still
        /// returned once. The text is not trimmed or split, so "A12 à A20" only matches a stored
        /// "A12 à A20", and case sensitivity depends on the column collation.
        /// </summary>
        private List<Produit> ObtenirProduitsParReperageEtTypeIdCT(string typeId, string reperage, SqlConnection connection, int userid)
        {
            List<Produit> produits = new List<Produit>();
            using (SqlCommand command = new SqlCommand(
                @"SELECT *
                    FROM produits 
                    WHERE type_id = @type_id 
                    AND user_id = @userid
                    AND (
                        CAST(reperage_ct AS NVARCHAR(MAX)) = @reperage 
                        OR CAST(reperage_ce AS NVARCHAR(MAX)) = @reperage 
                        OR CAST(ancien_reperage AS NVARCHAR(MAX)) = @reperage
                    )", connection))
            {
                command.Parameters.AddWithValue("@type_id", typeId ?? (object)DBNull.Value);
                // A string value makes AddWithValue send the parameter as nvarchar.
                command.Parameters.AddWithValue("@reperage", reperage);
                command.Parameters.AddWithValue("@userid", userid);

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Reads the produits columns in constructor order; SQL NULL becomes ""
                        // through DBNull.ToString. The six cable-only fields and NoticeUtilisation
                        // are null. An absent column name, such as a renamed DateHarn, throws
                        // IndexOutOfRangeException.
                        produits.Add(new Produit(
                            (int)reader["produit_id"],
                            reader["designation"].ToString(),
                            reader["observations"].ToString(),
                            reader["chemin"].ToString(),
                            reader["type_id"].ToString(),
                            reader["nom_fichier"].ToString(),
                            reader["user_id"].ToString(),
                            reader["num_bl"].ToString(),
                            reader["contact"].ToString(),
                            reader["reperage_ct"].ToString(),
                            reader["ancien_reperage"].ToString(),
                            reader["reperage_ce"].ToString(),
                            reader["nombre_brin"].ToString(),
                            reader["longueur_utile"].ToString(),
                            reader["accessoires"].ToString(),
                            reader["coef_securite"].ToString(),
                            reader["diametre"].ToString(),
                            reader["cmu_ensemble_brins"].ToString(),
                            reader["reglage"].ToString(),
                            reader["couleur"].ToString(),
                            reader["largeur_sangle"].ToString(),
                            reader["charge_traction"].ToString(),
                            reader["date_limite_controle"].ToString(),
                            reader["date_creation"].ToString(),
                            reader["allTextCertificat"].ToString(),
                            reader["cmu"].ToString(),
                            null, // Composition
                            null, // CableCroise
                            null, // NombreLongueurs
                            null, // ChargeRuptureMinimale
                            null, // TypeCable
                            null, // NuanceFils
                            null, // NoticeUtilisation
                            reader["DateHarn"].ToString() // DateHarn
                        ));
                    }
                }

            }

            return produits;
        }

        /// <summary>
        /// Same SQL and column mapping as the CT query; called only from the "CE" branch and its
        /// 17/18 retries.
        /// </summary>
        private List<Produit> ObtenirProduitsParReperageEtTypeIdCE(string typeId, string reperage, SqlConnection connection, int userid)
        {
            List<Produit> produits = new List<Produit>();
            using (SqlCommand command = new SqlCommand(
                @"SELECT * 
                    FROM produits 
                    WHERE type_id = @type_id 
                    AND user_id = @userid
                    AND (
                        CAST(reperage_ct AS NVARCHAR(MAX)) = @reperage 
                        OR CAST(reperage_ce AS NVARCHAR(MAX)) = @reperage 
                        OR CAST(ancien_reperage AS NVARCHAR(MAX)) = @reperage
                    )", connection))
            {
                command.Parameters.AddWithValue("@type_id", typeId ?? (object)DBNull.Value);
                command.Parameters.AddWithValue("@reperage", reperage);
                command.Parameters.AddWithValue("@userid", userid);

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        produits.Add(new Produit(
                            (int)reader["produit_id"],
                            reader["designation"].ToString(),
                            reader["observations"].ToString(),
                            reader["chemin"].ToString(),
                            reader["type_id"].ToString(),
                            reader["nom_fichier"].ToString(),
                            reader["user_id"].ToString(),
                            reader["num_bl"].ToString(),
                            reader["contact"].ToString(),
                            reader["reperage_ct"].ToString(),
                            reader["ancien_reperage"].ToString(),
                            reader["reperage_ce"].ToString(),
                            reader["nombre_brin"].ToString(),
                            reader["longueur_utile"].ToString(),
                            reader["accessoires"].ToString(),
                            reader["coef_securite"].ToString(),
                            reader["diametre"].ToString(),
                            reader["cmu_ensemble_brins"].ToString(),
                            reader["reglage"].ToString(),
                            reader["couleur"].ToString(),
                            reader["largeur_sangle"].ToString(),
                            reader["charge_traction"].ToString(),
                            reader["date_limite_controle"].ToString(),
                            reader["date_creation"].ToString(),
                            reader["allTextCertificat"].ToString(),
                            reader["cmu"].ToString(),
                            null, // Composition
                            null, // CableCroise
                            null, // NombreLongueurs
                            null, // ChargeRuptureMinimale
                            null, // TypeCable
                            null, // NuanceFils
                            null, // NoticeUtilisation
                            reader["DateHarn"].ToString() // DateHarn
                        ));
                    }
                }

            }

            return produits;
        }

        /// <summary>
        /// Same SQL and column mapping as the CT query; called for types starting with neither "CT"
        /// nor "CE".
        /// </summary>
        private List<Produit> ObtenirProduitsParReperageEtTypeId(string typeId, string reperage, SqlConnection connection, int userid)
        {
            List<Produit> produits = new List<Produit>();
            using (SqlCommand command = new SqlCommand(
                @"SELECT * 
                    FROM produits 
                    WHERE type_id = @type_id 
                    AND user_id = @userid
                    AND (
                        CAST(reperage_ct AS NVARCHAR(MAX)) = @reperage 
                        OR CAST(reperage_ce AS NVARCHAR(MAX)) = @reperage 
                        OR CAST(ancien_reperage AS NVARCHAR(MAX)) = @reperage
                    )", connection))
            {
                command.Parameters.AddWithValue("@type_id", typeId ?? (object)DBNull.Value);
                command.Parameters.AddWithValue("@reperage", reperage);
                command.Parameters.AddWithValue("@userid", userid);

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        produits.Add(new Produit(
                            (int)reader["produit_id"],
                            reader["designation"].ToString(),
                            reader["observations"].ToString(),
                            reader["chemin"].ToString(),
                            reader["type_id"].ToString(),
                            reader["nom_fichier"].ToString(),
                            reader["user_id"].ToString(),
                            reader["num_bl"].ToString(),
                            reader["contact"].ToString(),
                            reader["reperage_ct"].ToString(),
                            reader["ancien_reperage"].ToString(),
                            reader["reperage_ce"].ToString(),
                            reader["nombre_brin"].ToString(),
                            reader["longueur_utile"].ToString(),
                            reader["accessoires"].ToString(),
                            reader["coef_securite"].ToString(),
                            reader["diametre"].ToString(),
                            reader["cmu_ensemble_brins"].ToString(),
                            reader["reglage"].ToString(),
                            reader["couleur"].ToString(),
                            reader["largeur_sangle"].ToString(),
                            reader["charge_traction"].ToString(),
                            reader["date_limite_controle"].ToString(),
                            reader["date_creation"].ToString(),
                            reader["allTextCertificat"].ToString(),
                            reader["cmu"].ToString(),
                            null, // Composition
                            null, // CableCroise
                            null, // NombreLongueurs
                            null, // ChargeRuptureMinimale
                            null, // TypeCable
                            null, // NuanceFils
                            null, // NoticeUtilisation
                            reader["DateHarn"].ToString() // DateHarn
                        ));
                    }
                }

            }

            return produits;
        }

        /// <summary>
        /// Looks up the type_id for a type name. The name "CEELCABLE", exact case only, is looked
        /// up as "CEELCAB". The method returns the first row's type_id as a string, or null when no
        /// row matches. With several matching rows, which one is read first is not fixed because
        /// the query has no ORDER BY.
        /// </summary>
        public string ObtenirTypeIdParType(string type, SqlConnection connection)
        {
            if (type == "CEELCABLE")
            {
                type = "CEELCAB";
            }
            using (SqlCommand command = new SqlCommand(
        @"SELECT type_id FROM [dbo].[type] WHERE CAST(type AS NVARCHAR(MAX)) = @type", connection))
            {
                command.Parameters.AddWithValue("@type", type);

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return reader["type_id"].ToString();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Overwrites one produits row, chosen by ProduitId, with the current field values. The
        /// cable-only fields and NoticeUtilisation are not written. Every bound property must be
        /// non-null, because AddWithValue with a null value leaves the parameter without a value
        /// and SQL Server rejects the command. Rows read by the reperage queries hold "" rather
        /// than null for SQL NULL.
        /// </summary>
        public void MettreAJourProduit(SqlConnection connection)
        {
            using (SqlCommand command = new SqlCommand(
                "UPDATE produits SET designation = @designation, observations = @observations, chemin = @chemin, type_id = @typeId, nom_fichier = @nomFichier, user_id = @userId, num_bl = @numBl, contact = @contact, reperage_ct = @reperageCt, ancien_reperage = @ancienReperage, reperage_ce = @reperageCe, nombre_brin = @nombreBrin, longueur_utile = @longueurUtile, accessoires = @accessoires, coef_securite = @coefSecurite, diametre = @diametre, cmu_ensemble_brins = @cmuEnsembleBrins, reglage = @reglage, couleur = @couleur, largeur_sangle = @largeurSangle, charge_traction = @chargeTraction, date_limite_controle = @dateLimiteControle, date_creation = @dateCreation, allTextCertificat = @allTextCertificat, cmu = @cmu, DateHarn = @DateHarn " +
                "WHERE produit_id = @produitId", connection))
            {
                // If no row has this id, the UPDATE affects zero rows and the method still returns
                // normally.
                command.Parameters.AddWithValue("@produitId", this.ProduitId);
                command.Parameters.AddWithValue("@designation", this.Designation);
                command.Parameters.AddWithValue("@observations", this.Observations);
                command.Parameters.AddWithValue("@chemin", this.Chemin);
                command.Parameters.AddWithValue("@typeId", this.TypeId);
                command.Parameters.AddWithValue("@nomFichier", this.NomFichier);
                command.Parameters.AddWithValue("@userId", this.UserId);
                command.Parameters.AddWithValue("@numBl", this.NumBl);
                command.Parameters.AddWithValue("@contact", this.Contact);
                command.Parameters.AddWithValue("@reperageCt", this.ReperageCt);
                command.Parameters.AddWithValue("@ancienReperage", this.AncienReperage);
                command.Parameters.AddWithValue("@reperageCe", this.ReperageCe);
                command.Parameters.AddWithValue("@nombreBrin", this.NombreBrin);
                command.Parameters.AddWithValue("@longueurUtile", this.LongueurUtile);
                command.Parameters.AddWithValue("@accessoires", this.Accessoires);
                command.Parameters.AddWithValue("@coefSecurite", this.CoefSecurite);
                command.Parameters.AddWithValue("@diametre", this.Diametre);
                command.Parameters.AddWithValue("@cmuEnsembleBrins", this.CmuEnsembleBrins);
                command.Parameters.AddWithValue("@reglage", this.Reglage);
                command.Parameters.AddWithValue("@couleur", this.Couleur);
                command.Parameters.AddWithValue("@largeurSangle", this.LargeurSangle);
                command.Parameters.AddWithValue("@chargeTraction", this.ChargeTraction);
                command.Parameters.AddWithValue("@dateLimiteControle", this.DateLimiteControle);
                command.Parameters.AddWithValue("@dateCreation", this.DateCreation);
                command.Parameters.AddWithValue("@allTextCertificat", this.AllTextCertificat);
                command.Parameters.AddWithValue("@cmu", this.CMU);
                command.Parameters.AddWithValue("@DateHarn", this.DateHarn);



                // The affected-row count is discarded. The command runs on the caller's connection
                // with no transaction set here, so the caller's transaction handling applies.
                command.ExecuteNonQuery();
            }
        }
    }

}
