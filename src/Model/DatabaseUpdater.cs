using System;
using System.Data.SqlClient;
using System.Data;

namespace WPFControleSytabex.Model
{
    /// <summary>
    /// Assigns each remote product to a client account by matching the client part of its file name
    /// against users.client_name.
    /// </summary>
    public class DatabaseUpdater
    {
        /// <summary>
        /// SYTABEX_LOCAL_DB and SYTABEX_API_DB, when set, replace these connection strings.
        /// </summary>
        private string localConnectionString = Environment.GetEnvironmentVariable("SYTABEX_LOCAL_DB") ?? "Server=localhost\\SQLEXPRESS;Database=ApiLoginConnection;Trusted_Connection=True;TrustServerCertificate=True;";
        private string remoteConnectionString = Environment.GetEnvironmentVariable("SYTABEX_API_DB") ?? "Server=203.0.113.10;Database=sytabex_api;User Id=SA;Password=<PASSWORD>;";

        /// <summary>
        /// Products with no matching user keep their current user_id, but every row is still
        /// written back.
        /// </summary>
        public void UpdateUserIdsInProducts()
        {
            // Charge les utilisateurs depuis la base locale
            DataTable localUsers = LoadUsersFromDatabase(localConnectionString);

            // Charge les utilisateurs depuis la base à distance pour les mises à jour
            DataTable remoteUsers = LoadUsersFromDatabase(remoteConnectionString);

            // Charge les produits depuis la base à distance
            DataTable products = LoadProductsFromDatabase();

            // Met à jour les produits
            foreach (DataRow product in products.Rows)
            {
                string nomFichier = product["nom_fichier"].ToString();
                string clientName = ExtractClientName(nomFichier);
                // For example, "ABC Levage_123.pdf" gives "ABC Levage" and then "ABCLevage".
                clientName = CleanClientName(clientName); // Nettoyer le nom du client

                // Trouver l'utilisateur correspondant dans la table users
                DataRow user = FindUserByClientName(remoteUsers, clientName);
                if (user != null)
                {
                    product["user_id"] = user["user_id"];
                }
            }

            // Met à jour la base de données distante
            UpdateProductsInDatabase(products);
        }

        private DataTable LoadUsersFromDatabase(string connectionString)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand("SELECT user_id, client_name FROM users;", connection))
            {
                connection.Open();
                var dataTable = new DataTable();
                using (var reader = command.ExecuteReader())
                {
                    dataTable.Load(reader);
                }
                return dataTable;
            }
        }

        private DataTable LoadProductsFromDatabase()
        {
            using (var connection = new SqlConnection(remoteConnectionString))
            using (var command = new SqlCommand("SELECT produit_id, nom_fichier, user_id FROM produits;", connection))
            {
                connection.Open();
                var dataTable = new DataTable();
                using (var reader = command.ExecuteReader())
                {
                    dataTable.Load(reader);
                }
                return dataTable;
            }
        }

        private void UpdateProductsInDatabase(DataTable products)
        {
            using (var connection = new SqlConnection(remoteConnectionString))
            {
                connection.Open();
                foreach (DataRow product in products.Rows)
                {
                    // Each row gets its own UPDATE on one open connection with no transaction, so
                    // a failure partway leaves earlier rows already written.
                    using (var command = new SqlCommand("UPDATE produits SET user_id = @user_id WHERE produit_id = @produit_id;", connection))
                    {
                        command.Parameters.AddWithValue("@user_id", product["user_id"]);
                        command.Parameters.AddWithValue("@produit_id", product["produit_id"]);
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Only an underscore after the first character splits the name. With a leading underscore
        /// the whole name is returned.
        /// </summary>
        private string ExtractClientName(string nomFichier)
        {
            // Trouver l'index du premier underscore
            int underscoreIndex = nomFichier.IndexOf('_');

            // Si un underscore est trouvé, tout ce qu'il y a avant est le nom du client
            if (underscoreIndex > 0)
            {
                return nomFichier.Substring(0, underscoreIndex);
            }

            // Sinon, retourne le nom du fichier entier si aucun underscore n'est trouvé
            return nomFichier;
        }

        /// <summary>
        /// Only spaces, dots, parentheses, hyphens, underscores and é/è are normalised. Other
        /// accents stay, and case is left to the comparison.
        /// </summary>
        private string CleanClientName(string clientName)
        {
            // Supprimer/remplacer les caractères spéciaux, espaces, etc.
            // pour correspondre au format des noms dans users.client_name
            return clientName
                .Replace(" ", "")
                .Replace(".", "")
                .Replace("(", "")
                .Replace(")", "")
                .Replace("-", "")
                .Replace("_", "")
                .Replace("é", "e")
                .Replace("è", "e");
        }

        /// <summary>
        /// The first match wins, so duplicate client names resolve to the earliest row.
        /// </summary>
        private DataRow FindUserByClientName(DataTable users, string clientName)
        {
            foreach (DataRow user in users.Rows)
            {
                if (user["client_name"].ToString().Equals(clientName, StringComparison.OrdinalIgnoreCase))
                {
                    return user;
                }
            }
            return null;
        }
    }
}
