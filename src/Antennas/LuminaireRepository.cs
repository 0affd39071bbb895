using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Folders;
using Newtonsoft.Json;
using RevitLightingPlugin.Models;

namespace Antennas
{
    /// <summary>
    /// Gestion de la base de données JSON des luminaires
    /// </summary>
    public class LuminaireRepository
    {
        /// <summary>
        /// This path is fixed at construction. Every load and save reads or rewrites this whole
        /// file.
        /// </summary>
        private readonly string _databasePath;
        /// <summary>
        /// The lock is static, so all repository instances in the process serialise their file
        /// access through it. It does not coordinate with other processes.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Constructing the repository touches the disk. It creates the folder if needed and seeds
        /// the default catalogue only when the file is absent. An existing file is never replaced
        /// here, even if it is empty.
        /// </summary>
        public LuminaireRepository()
        {
            // Utilise AppData pour le fichier JSON
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string pluginFolder = Path.Combine(appDataPath, "RevitLightingPlugin");
            
            if (!Directory.Exists(pluginFolder))
            {
                Directory.CreateDirectory(pluginFolder);
            }
            
            _databasePath = Path.Combine(pluginFolder, "luminaires_database.json");
            
            // Créer la base de données si elle n'existe pas
            if (!File.Exists(_databasePath))
            {
                SaveDatabase(GetDefaultDatabase());
            }
        }

        /// <summary>
        /// Charge la base de données depuis le fichier JSON
        /// </summary>
        private List<LuminaireInfo> LoadDatabase(bool forWrite = false)
        {
            lock (_lock)
            {
                // A missing, locked or unparsable file is logged and read as an empty list. Add
                // and Remove would save that empty list over it, so for them the error reaches the
                // caller and the file is left as it was.
                try
                {
                    string json = File.ReadAllText(_databasePath);
                    // A JSON literal null deserialises to null. The fallback keeps the result
                    // non-null.
                    return JsonConvert.DeserializeObject<List<LuminaireInfo>>(json) ?? new List<LuminaireInfo>();
                }
                catch (Exception ex)
                {
                    FileLogger.Error("ERREUR CHARGEMENT BDD", $"Erreur lecture fichier JSON: {_databasePath}{Localization.Strings.BG()}", ex);
                    if (forWrite) throw;
                    return new List<LuminaireInfo>();
                }
            }
        }

        /// <summary>
        /// Sauvegarde la base de données dans le fichier JSON
        /// </summary>
        private void SaveDatabase(List<LuminaireInfo> luminaires)
        {
            lock (_lock)
            {
                string json = JsonConvert.SerializeObject(luminaires, Formatting.Indented);
                // Unlike loading, a write failure is not caught and propagates to the caller.
                File.WriteAllText(_databasePath, json);
            }
        }

        /// <summary>
        /// Base de données par défaut avec des luminaires génériques
        /// </summary>
        private static List<LuminaireInfo> GetDefaultDatabase()
        {
            // The seed entries get ids 1 to 10 in array order. The counter advances inside the
            // Select, which ToList enumerates once.
            int idCounter = 1;
            var luminaires = new[]
            {
                new { Fab = Localization.Strings.EC(), Nom = "Linéaire LED 20W", Ref = "LIN-20W", Flux = 2000, Puis = 20, Eff = 100, CT = 3000, Type = Localization.Strings.Ed(), Cat = Localization.Strings.EE(), IP = "IP20" },
                new { Fab = Localization.Strings.EF(), Nom = "Linéaire LED 36W", Ref = "LIN-36W", Flux = 3600, Puis = 36, Eff = 100, CT = 4000, Type = Localization.Strings.Eg(), Cat = Localization.Strings.dS(), IP = "IP20" },
                new { Fab = Localization.Strings.EF(), Nom = "Linéaire LED 18W", Ref = "LIN-18W", Flux = 1800, Puis = 18, Eff = 100, CT = 4000, Type = Localization.Strings.EI(), Cat = Localization.Strings.Ei(), IP = "IP20" },
                new { Fab = Localization.Strings.EC(), Nom = "Downlight LED 10W", Ref = "SPOT-10W", Flux = 800, Puis = 10, Eff = 80, CT = 3000, Type = Localization.Strings.EK(), Cat = Localization.Strings.Ek(), IP = "IP20" },
                new { Fab = Localization.Strings.EF(), Nom = "Downlight LED 40W", Ref = "SPOT-40W", Flux = 4000, Puis = 40, Eff = 100, CT = 4000, Type = Localization.Strings.Eg(), Cat = "Retail", IP = "IP44" },
                new { Fab = Localization.Strings.EC(), Nom = "Plafonnier LED 36W", Ref = "PLAF-36W", Flux = 3600, Puis = 36, Eff = 100, CT = 6500, Type = "Nature direct", Cat = Localization.Strings.Eo(), IP = Localization.Strings.EP() },
                new { Fab = Localization.Strings.Ep(), Nom = Localization.Strings.EQ(), Ref = Localization.Strings.Eq(), Flux = 5000, Puis = 50, Eff = 100, CT = 4000, Type = Localization.Strings.ER(), Cat = Localization.Strings.Ek(), IP = "IP20" },
                new { Fab = Localization.Strings.Er(), Nom = "Applique murale LED 15W", Ref = "APQ-15W", Flux = 1500, Puis = 15, Eff = 100, CT = 3000, Type = "Wall direct", Cat = Localization.Strings.Ek(), IP = "IP20" },
                new { Fab = Localization.Strings.Et(), Nom = "Linéaire LED 25W", Ref = "LIN-25W", Flux = 2500, Puis = 25, Eff = 100, CT = 4000, Type = Localization.Strings.Ed(), Cat = Localization.Strings.dS(), IP = "IP20" },
                new { Fab = Localization.Strings.EF(), Nom = "Lustre LED 100W", Ref = "LUSTRE-100W", Flux = 10000, Puis = 100, Eff = 100, CT = 5000, Type = "Indirect", Cat = "Hospitality", IP = Localization.Strings.EP() }
            };

            // Seeded fittings have no Revit family or IES file; both paths are empty strings.
            return luminaires.Select(l => new LuminaireInfo
            {
                Id = idCounter++,
                Fabricant = l.Fab,
                Nom = l.Nom,
                Reference = l.Ref,
                FluxLumineux = l.Flux,
                Puissance = l.Puis,
                Efficacite = l.Eff,
                TemperatureCouleur = l.CT,
                CheminFamilleRevit = string.Empty,
                CheminFichierIES = string.Empty,
                TypeLuminaire = l.Type,
                CategorieUsage = l.Cat,
                IndiceProtection = l.IP
            }).ToList();
        }

        /// <summary>
        /// Ajoute un nouveau luminaire
        /// </summary>
        public void Add(LuminaireInfo luminaire)
        {
            var luminaires = LoadDatabase(true);
            
            // Générer un nouvel ID
            luminaire.Id = luminaires.Count == 0 ? 1 : luminaires.Max(l => l.Id) + 1;
            
            luminaires.Add(luminaire);
            SaveDatabase(luminaires);
        }

        /// <summary>
        /// Retourne tous les luminaires triés par ID
        /// </summary>
        public List<LuminaireInfo> GetAll()
        {
            // The file keeps insertion order, so sorting is done on every read.
            return LoadDatabase().OrderBy(l => l.Id).ToList();
        }

        /// <summary>
        /// Met à jour un luminaire existant
        /// </summary>
        public void Update(LuminaireInfo luminaire)
        {
            var luminaires = LoadDatabase();
            int index = luminaires.FindIndex(l => l.Id == luminaire.Id);
            
            // An unknown id is ignored silently and nothing is written.
            if (index >= 0)
            {
                luminaires[index] = luminaire;
                SaveDatabase(luminaires);
            }
        }

        /// <summary>
        /// Supprime un luminaire
        /// </summary>
        public void Remove(int id)
        {
            var luminaires = LoadDatabase(true);
            // Every entry with that id is removed. The file is rewritten even when none matched.
            luminaires.RemoveAll(l => l.Id == id);
            SaveDatabase(luminaires);
        }
    }
}
