/*
 * Builds a bindable row for one certificate line and fills its linked Produit, either from the
 * Produit passed in or by looking up the article code in article.csv. The first full constructor
 * picks the path: with both a product list and a product it reconciles them, otherwise it searches
 * the CSV. Both paths set the CT or CE serial field according to whether CodeArticle starts with
 * "CT", store the creation date as dd/MM/yyyy with a control deadline one year later, and throw
 * FormatException for a date in any other format. The second full constructor only assigns values
 * and runs no binding.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

namespace WPFControleSytabex.Model
{
    public class CSVProduits : INotifyPropertyChanged
    {
        private Produit _produitBdd;
        private string quantite;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Only ProduitBdd and Quantite call this, so a bound view is told about changes to those
        /// two properties and no others.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public Produit ProduitBdd
        {
            get { return _produitBdd; }
            set
            {
                // Reference comparison: assigning the same Produit instance raises no event, while
                // a different instance with equal contents does.
                if (_produitBdd != value)
                {
                    _produitBdd = value;
                    OnPropertyChanged(nameof(ProduitBdd));
                }
            }
        }

        public string CodeArticle { get; set; }
        public string CodeCertificat { get; set; }
        public string NumSerie { get; set; }
        public string Libelle { get; set; }
        public string Quantite
        {
            get { return quantite; }
            set
            {
                if (quantite != value)
                {
                    quantite = value;
                    OnPropertyChanged(nameof(Quantite));
                }
            }
        }
        public string NumBL { get; set; }
        public string NomClient { get; set; }
        public string DateCreation { get; set; }
        public string NomBac { get; set; }
        public string NomProprietaire { get; set; }
        public string NomFichier { get; set; }
        public string AncienNumero { get; set; }
        public string PathPdf { get; set; }
        public bool IsSelected { get; set; }
        /// <summary>
        /// Default label; neither constructor assigns it.
        /// </summary>
        public string LibelleCmuCertificat { get; set; } = "CMU";
        /// <summary>
        /// Only the second full constructor assigns this, so the first leaves it at Guid.Empty.
        /// </summary>
        public Guid UniqueId { get; set; }

        public ObservableCollection<Produit> LesProduitBdds { get; set; }

        public CSVProduits() { }

        /// <summary>
        /// The binding step runs inside the constructor, so a date that is not dd/MM/yyyy makes
        /// construction itself throw FormatException.
        /// </summary>
        public CSVProduits(string codeArticle, string codeCertificat, string numSerie, string libelle, string quantite, 
            string numBL, string nomClient, string dateCreation, string nomBac, string nomProprietaire, string nomFichier, 
            Produit produitBdd, string ancienNumero, ObservableCollection<Produit> lesProduitBdds, string aPathPdf)
        {
            CodeArticle = codeArticle;
            CodeCertificat = codeCertificat;
            NumSerie = numSerie;
            Libelle = libelle;
            Quantite = quantite;
            NumBL = numBL;
            NomClient = nomClient;
            DateCreation = dateCreation;
            NomBac = nomBac;
            NomProprietaire = nomProprietaire;
            NomFichier = nomFichier;
            ProduitBdd = produitBdd;
            AncienNumero = ancienNumero;
            LesProduitBdds = lesProduitBdds;
            IsSelected = false;
            PathPdf = aPathPdf;

            // Both values are needed for reconciliation; a product passed without a list goes to
            // the CSV lookup instead.
            if (LesProduitBdds != null && ProduitBdd != null)
            {
                BindProduitBddEtProduitCsv();
            }
            else
            {
                BindProduitParCodeArticle();
            }
        }

        /// <summary>
        /// Assigns every value as given, including IsSelected, and leaves ProduitBdd untouched.
        /// </summary>
        public CSVProduits(string codeArticle, string codeCertificat, string numSerie, string libelle, string quantite,
            string numBL, string nomClient, string dateCreation, string nomBac, string nomProprietaire, string nomFichier,
            Produit produitBdd, string ancienNumero, ObservableCollection<Produit> lesProduitBdds, bool aIsSelected, string aPathPdf, Guid aUniqueId)
        {
            CodeArticle = codeArticle;
            CodeCertificat = codeCertificat;
            NumSerie = numSerie;
            Libelle = libelle;
            Quantite = quantite;
            NumBL = numBL;
            NomClient = nomClient;
            DateCreation = dateCreation;
            NomBac = nomBac;
            NomProprietaire = nomProprietaire;
            NomFichier = nomFichier;
            ProduitBdd = produitBdd;
            AncienNumero = ancienNumero;
            LesProduitBdds = lesProduitBdds;
            IsSelected = aIsSelected;
            PathPdf = aPathPdf;
            UniqueId = aUniqueId;
        }

        #region Mettre la logique des donnée CSV dans ProduitBdd CSVProduits
        /// <summary>
        /// Does nothing when CodeArticle is null or empty. Otherwise it scans article.csv for the
        /// first row whose second column matches CodeArticle and rebuilds ProduitBdd from that row.
        /// </summary>
        private void BindProduitParCodeArticle()
        {
            var documentsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "CSV");
            var fileName = "article.csv";

            // Vérifier si le chemin Z:\ existe
            var csvPath = @"Z:\CERTIFICATS\CSV";
            // Uses the network share when that folder exists, otherwise Documents\CSV; the file
            // must be named article.csv in either place.
            var csvFullPath = Path.Combine(Directory.Exists(csvPath) ? csvPath : documentsPath, fileName);

            if (!string.IsNullOrEmpty(CodeArticle))
            {
                try
                {
                    // FileShare.ReadWrite lets the file open even if another process already has
                    // it open for writing.
                    using var fileStream = new FileStream(csvFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    using var reader = new StreamReader(fileStream, Encoding.GetEncoding("ISO-8859-1"));
                    // The first line is taken as a header and skipped, so a file without a header
                    // loses its first article.
                    reader.ReadLine(); // Ignorer l'en-tête
                    while (!reader.EndOfStream)
                    {
                        var ligne = reader.ReadLine();
                        // Fields are split on ';' with no handling of quotes, so a quoted value
                        // containing ';' shifts every later column.
                        var colonnes = ligne.Split(';');

                        // Rows with fewer than 13 fields are skipped. The match ignores
                        // surrounding spaces and case, so " ct-100 " in the file matches "CT-100".
                        if (colonnes.Length >= 13 && colonnes[1].Trim().Equals(this.CodeArticle, StringComparison.OrdinalIgnoreCase))
                        {
                            // Column 5 feeds both CMU fields, and column 10 is not read.
                            this.ProduitBdd = new Produit
                            {
                                Designation = colonnes[2].Trim(),
                                Diametre = colonnes[3].Trim(),
                                NombreBrin = colonnes[4].Trim(),
                                CMU = colonnes[5].Trim(),
                                CmuEnsembleBrins = colonnes[5].Trim(),
                                LongueurUtile = colonnes[6].Trim(),
                                Reglage = colonnes[7].Trim(),
                                Accessoires = colonnes[8].Trim(),
                                CoefSecurite = colonnes[9].Trim(),
                                LargeurSangle = colonnes[11].Trim(),
                                Couleur = colonnes[12].Trim()
                            };

                            // Case-sensitive, so an article code beginning with lowercase "ct"
                            // takes the CE branch.
                            if (this.CodeArticle.StartsWith("CT"))
                            {
                                // Parsed with the current culture. For example, a CMU of "2000"
                                // gives a ChargeTraction of "3000". When the value does not parse,
                                // ChargeTraction stays unset and the loop carries on.
                                if (double.TryParse(this.ProduitBdd.CMU, out double cmu))
                                {
                                    cmu *= 1.5; // La Capacité de charge à la traction est égale à 1,5 fois la CMU
                                    this.ProduitBdd.ChargeTraction = cmu.ToString();
                                }
                                else
                                {
                                    Console.WriteLine("Valeur CMU dans articles.csv est invalide !");
                                }
                                
                                this.ProduitBdd.ReperageCt = this.NumSerie;
                                this.ProduitBdd.AncienReperage = this.AncienNumero;
                            }
                            else
                            {
                                this.ProduitBdd.ReperageCe = this.NumSerie;
                            }

                            // Replaces the designation just read from column 2, so the CSV
                            // designation never survives this path.
                            this.ProduitBdd.Designation = this.Libelle;

                            if (DateTime.TryParseExact(this.DateCreation, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime parsedDate))
                            {
                                this.ProduitBdd.DateCreation = parsedDate.ToString("dd/MM/yyyy"); // Formatage en dd/MM/yyyy
                                // AddYears keeps the day where it can: 05/03/2023 gives
                                // 05/03/2024, while 29/02/2024 gives 28/02/2025.
                                this.ProduitBdd.DateLimiteControle = parsedDate.AddYears(1).ToString("dd/MM/yyyy"); // Date + 1 an, formatée en dd/MM/yyyy
                            }
                            else
                            {
                                // The generic catch below lets this one through, so a bad date
                                // leaves the constructor as it does on the other paths.
                                throw new FormatException("La date de création est au format incorrect.");
                            }

                            this.ProduitBdd.NoticeUtilisation = "Notice fournie";

                            // Only the first matching row is used; later duplicates are ignored.
                            break; // Produit trouvé, sortir de la boucle
                        }
                    }


                }
                catch (IOException ioEx)
                {
                    // FileNotFoundException and DirectoryNotFoundException derive from
                    // IOException, so a missing file also prints this message and continues to the
                    // fallback below.
                    Console.WriteLine($"Le fichier 'article.csv' est actuellement utilisé par un autre programme : {ioEx.Message}");
                }
                catch (Exception ex) when (ex is not FormatException)
                {
                    Console.WriteLine($"Erreur lors de la lecture du fichier CSV 'article.csv' : {ex.Message}");
                }

                // Vérifie si ProduitBdd est toujours null et s'il y a un problème
                if (this.ProduitBdd == null)
                {
                    // Reached when no row matched or reading failed before a match. If a Produit
                    // was passed in without a list, ProduitBdd is not null, so it is kept
                    // unchanged.
                    this.ProduitBdd = new Produit
                    {
                        Designation = this.Libelle
                    };

                    // Repeats the serial, date and notice rules of the matched-row branch, but
                    // without CSV data or a ChargeTraction.
                    if (this.CodeArticle.StartsWith("CT"))
                    {
                        this.ProduitBdd.ReperageCt = this.NumSerie;
                        this.ProduitBdd.AncienReperage = this.AncienNumero;
                    }
                    else
                    {
                        this.ProduitBdd.ReperageCe = this.NumSerie;
                    }

                    this.ProduitBdd.Designation = this.Libelle;

                    if (DateTime.TryParseExact(this.DateCreation, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime parsedDate))
                    {
                        this.ProduitBdd.DateCreation = parsedDate.ToString("dd/MM/yyyy"); // Formatage en dd/MM/yyyy
                        this.ProduitBdd.DateLimiteControle = parsedDate.AddYears(1).ToString("dd/MM/yyyy"); // Date + 1 an, formatée en dd/MM/yyyy
                    }
                    else
                    {
                        throw new FormatException("La date de création est au format incorrect.");
                    }

                    this.ProduitBdd.NoticeUtilisation = "Notice fournie";
                }
            }
        }

        /// <summary>
        /// Public, so it can be called again after construction to re-apply NumSerie, AncienNumero,
        /// Libelle and DateCreation to the current ProduitBdd. CodeArticle and CodeCertificat must
        /// be non-null, because StartsWith and Contains are called on them.
        /// </summary>
        public void BindProduitBddEtProduitCsv()
        {
            if (ProduitBdd != null)
            {
                if (this.CodeArticle.StartsWith("CT"))
                {
                    // When no old number was supplied, the product's current CT serial becomes the
                    // old number before it is overwritten on the next line.
                    if (string.IsNullOrEmpty(this.AncienNumero))
                    {
                        this.AncienNumero = this.ProduitBdd.ReperageCt;
                    }

                    
                        this.ProduitBdd.ReperageCt = this.NumSerie;
                    this.ProduitBdd.AncienReperage = this.AncienNumero;

                    // Only one prefix is removed, and ReperageCt takes precedence. For example,
                    // with an empty AncienNumero, an existing "CT123" and NumSerie "CT456",
                    // ReperageCt becomes "456" and AncienReperage stays "CT123". A null NumSerie
                    // makes this call throw.
                    if (this.ProduitBdd.ReperageCt.StartsWith("CT"))
                    {
                        this.ProduitBdd.ReperageCt = this.ProduitBdd.ReperageCt.Substring(2);
                    }
                    else
                    if (this.ProduitBdd.AncienReperage?.StartsWith("CT") == true)
                    {
                        this.ProduitBdd.AncienReperage = this.ProduitBdd.AncienReperage.Substring(2);
                    }

                    // An empty old number is shown as "-".
                    if (string.IsNullOrEmpty(this.ProduitBdd.AncienReperage))
                    {
                        this.ProduitBdd.AncienReperage = "-";
                    }
                }
                else
                {
                    this.ProduitBdd.ReperageCe = this.NumSerie;    
                }

                // Unlike the CSV path, an existing designation is kept and Libelle only fills a
                // blank one.
                if (string.IsNullOrEmpty(this.ProduitBdd.Designation))
                {
                    this.ProduitBdd.Designation = this.Libelle;
                }


                if (DateTime.TryParseExact(this.DateCreation, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime parsedDate))
                {
                    this.ProduitBdd.DateCreation = parsedDate.ToString("dd/MM/yyyy"); // Formatage en dd/MM/yyyy
                    this.ProduitBdd.DateLimiteControle = parsedDate.AddYears(1).ToString("dd/MM/yyyy"); // Date + 1 an, formatée en dd/MM/yyyy
                }
                else
                {
                    throw new FormatException("La date de création est au format incorrect.");
                }

                this.ProduitBdd.NoticeUtilisation = "Notice fournie";
            }
            else // ProduitBdd null
            {
                // Builds a fresh product from the row values alone, matching the CSV fallback
                // apart from the prefix stripping and the "-" default.
                this.ProduitBdd = new Produit();

                if (this.CodeArticle.StartsWith("CT"))
                {
                    this.ProduitBdd.ReperageCt = this.NumSerie;
                    this.ProduitBdd.AncienReperage = this.AncienNumero;
                }
                else
                {
                    this.ProduitBdd.ReperageCe = this.NumSerie;
                }
                this.ProduitBdd.Designation = this.Libelle;
                if (DateTime.TryParseExact(this.DateCreation, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime parsedDate))
                {
                    this.ProduitBdd.DateCreation = parsedDate.ToString("dd/MM/yyyy"); // Formatage en dd/MM/yyyy
                    this.ProduitBdd.DateLimiteControle = parsedDate.AddYears(1).ToString("dd/MM/yyyy"); // Date + 1 an, formatée en dd/MM/yyyy
                }
                else
                {
                    throw new FormatException("La date de création est au format incorrect.");
                }

                this.ProduitBdd.NoticeUtilisation = "Notice fournie";
            }

            // Runs after either branch, so a certificate code containing "GENERAL" always takes
            // Libelle as its designation, even over a designation kept above.
            if (this.CodeCertificat.Contains("GENERAL"))
            {
                this.ProduitBdd.Designation = this.Libelle;
            }
        }
        #endregion
    }
}
