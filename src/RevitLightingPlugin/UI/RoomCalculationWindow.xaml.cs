/*
 * Holds the per-room state behind a Revit lighting calculation window, plus a fixed catalogue of
 * activity types with illuminance, uniformity and glare values. Each RoomViewModel wraps one Revit
 * Room with display fields and editable inputs, and raises PropertyChanged for the editable ones
 * so bound controls refresh. Free-text maintenance factor and work-plane height are parsed on read
 * into nullable numbers, returning null for blank or out-of-range text. The constructor fills the
 * activity choices from the static catalogue through GetActivityTypesByCategory for the Office
 * category, and IsCustomActivity is derived from the selected entry's Code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

namespace RevitLightingPlugin.UI
{
    /// <summary>
    /// ViewModel pro jednu místnost
	/// Uživatel může u místnosti přidat vlastní faktor udržovací údržby M a pracovní rovinu.
	/// Pokud pole neuvede (nebo neplatná hodnota), použije se výchozí logika ze zvoleného typu činnosti.
    /// </summary>
    public class RoomViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The Revit Room element this row stands for; this and the display properties below are
        /// plain auto-properties without change notification, so values assigned after binding do
        /// not refresh the UI.
        /// </summary>
        public Room Room { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public string Level { get; set; }
        /// <summary>
        /// Area is kept as an already formatted string, so nothing here converts units or rounds
        /// it.
        /// </summary>
        public string AreaDisplay { get; set; }
        public int LuminaireCount { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            // Raises PropertyChanged on every assignment, even when the value is the same as
            // before.
            set { _isSelected = value; RaisePropertyChanged(nameof(IsSelected)); }
        }

        /// <summary>
        /// Replacing this list does not touch _selectedActivityType, so the selection can still
        /// hold an entry that is not in the new list.
        /// </summary>
        private List<RoomActivityType> _availableActivityTypes;
        public List<RoomActivityType> AvailableActivityTypes
        {
            get => _availableActivityTypes;
            set { _availableActivityTypes = value; RaisePropertyChanged(nameof(AvailableActivityTypes)); }
        }

        private RoomActivityType _selectedActivityType;
        public RoomActivityType SelectedActivityType
        {
            get => _selectedActivityType;
            // Setting this also raises IsCustomActivity, because that property is computed from
            // _selectedActivityType and has no setter of its own; without the second notification,
            // controls bound to IsCustomActivity would keep their old state.
            set
            {
                _selectedActivityType = value;
                RaisePropertyChanged(nameof(SelectedActivityType));
                RaisePropertyChanged(nameof(IsCustomActivity));
            }
        }

        /// <summary>
        /// Starts at 300, the same value as RequiredLux on the catalogue's "custom" entry.
        /// </summary>
        private double _customLux = 300;
        public double CustomLux
        {
            get => _customLux;
            set { _customLux = value; RaisePropertyChanged(nameof(CustomLux)); }
        }

        /// <summary>
        /// Case-sensitive comparison against the catalogue's "custom" code; a null selection gives
        /// null == "custom", which is false.
        /// </summary>
        public bool IsCustomActivity => _selectedActivityType?.Code == "custom";

        private string _maintenanceFactorText = string.Empty;
        public string MaintenanceFactorText
        {
            get => _maintenanceFactorText;
            // Null is stored as an empty string, so the Trim calls in the parsing properties below
            // never see null.
            set { _maintenanceFactorText = value ?? string.Empty; RaisePropertyChanged(nameof(MaintenanceFactorText)); }
        }

        /// <summary>
        /// Parsovaná hodnota M. Vrací null, pokud je hodnota prázdná nebo nevalidní
        /// (pak se použije default z ActivityType). Validní interval (0, 1.0].
        /// </summary>
        public double? ParsedMaintenanceFactor
        {
            get
            {
                // Replacing the comma lets users type a decimal comma, which the invariant culture
                // would not read as a decimal point: "0,8" becomes "0.8" and parses to 0.8.
                string s = _maintenanceFactorText.Trim().Replace(',', '.');
                if (s.Length == 0) return null;
                // NumberStyles.Float allows surrounding whitespace, a sign, a decimal point and an
                // exponent, so "8e-1" also gives 0.8. The range check then rejects zero,
                // negatives, values above 1.0, NaN and Infinity: "0" and "1.2" both return null,
                // while "1" returns 1.0.
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) &&
                    v > 0 && v <= 1.0)
                {
                    return v;
                }
                return null;
            }
        }

        /// <summary>True, pokud je hodnota validní nebo prázdná (= použije se default).</summary>
        public bool IsMaintenanceFactorValid
        {
            // ParsedMaintenanceFactor is null both for blank and for bad text; this property tells
            // them apart, giving true for "" or "  " and false for "abc" or "1.5".
            get => _maintenanceFactorText.Trim().Length == 0 || ParsedMaintenanceFactor.HasValue;
        }

        private string _workPlaneHeightText = string.Empty;
        public string WorkPlaneHeightText
        {
            get => _workPlaneHeightText;
            // Null is coerced to an empty string, as for the maintenance factor text.
            set { _workPlaneHeightText = value ?? string.Empty; RaisePropertyChanged(nameof(WorkPlaneHeightText)); }
        }

        /// <summary>
        /// Same parsing as ParsedMaintenanceFactor, but the accepted range is 0 to 5.0 with both
        /// ends included, so zero is valid here: "2,5" gives 2.5, "0" gives 0, while "-0.1" and
        /// "5.01" give null.
        /// </summary>
        public double? ParsedWorkPlaneHeight
        {
            get
            {
                string s = _workPlaneHeightText.Trim().Replace(',', '.');
                if (s.Length == 0) return null;
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) &&
                    v >= 0 && v <= 5.0)
                {
                    return v;
                }
                return null;
            }
        }

        /// <summary>
        /// Both flags start with the same defaults that RoomActivityType gives its own IncludeFloor
        /// and IncludeUGR; choosing another SelectedActivityType does not copy those values into
        /// these properties.
        /// </summary>
        private bool _includeFloor = false;
        public bool IncludeFloor
        {
            get => _includeFloor;
            set { _includeFloor = value; RaisePropertyChanged(nameof(IncludeFloor)); }
        }

        private bool _includeUGR = true;
        public bool IncludeUGR
        {
            get => _includeUGR;
            set { _includeUGR = value; RaisePropertyChanged(nameof(IncludeUGR)); }
        }

        /// <summary>True, pokud je hodnota workplane validní nebo prázdná (= použije se default).</summary>
        public bool IsWorkPlaneHeightValid
        {
            // True for blank text or any value accepted by ParsedWorkPlaneHeight; false for text
            // that is non-blank but does not parse or lies outside 0 to 5.0.
            get => _workPlaneHeightText.Trim().Length == 0 || ParsedWorkPlaneHeight.HasValue;
        }

        public RoomViewModel()
        {
            // GetActivityTypesByCategory keeps catalogue order, so index 0 is the first Office
            // entry, "office". The backing field is set directly, so construction raises no
            // SelectedActivityType or IsCustomActivity notification. The [0] index would throw if
            // the category had no entries.
            AvailableActivityTypes = RoomActivityType.GetActivityTypesByCategory(RoomCategory.Office);
            _selectedActivityType = AvailableActivityTypes[0];
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers, the null-conditional call makes this a no-op.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Typ činnosti místnosti s hodnotami z EN 12464-1
    /// </summary>
    public class RoomActivityType
    {
        /// <summary>
        /// Identifier compared with "custom" by RoomViewModel.IsCustomActivity; the display name is
        /// not used for that test.
        /// </summary>
        public string Code { get; set; }
        public string DisplayName { get; set; }
        public int RequiredLux { get; set; }
        public double UniformityMin { get; set; }
        public int MaxUGR { get; set; }
        /// <summary>
        /// An entry is returned for each category listed here, so entries that name all four
        /// categories appear in every filtered list.
        /// </summary>
        public RoomCategory[] Categories { get; set; }

        /// <summary>
        /// Volitelný override faktoru udržovací údržby M.
        /// </summary>
        public double? MaintenanceFactor { get; set; }

        /// <summary>
        /// Volitelný override výšky pracovní roviny (m AFL).
        /// </summary>
        public double? WorkPlaneHeight { get; set; }

        /// <summary>Default odpověď na "Zahrnout podlahu?" pro daný typ.</summary>
        public bool IncludeFloor { get; set; }

        /// <summary>Default odpověď na "Zahrnout UGR?" pro daný typ.</summary>
        public bool IncludeUGR { get; set; } = true;

        /// <summary>
        /// Lets a list or combo box with no item template show DisplayName as the item text.
        /// </summary>
        public override string ToString() => DisplayName;

        public static List<RoomActivityType> GetActivityTypesByCategory(RoomCategory category)
        {
            // Scans the whole catalogue on each call and returns a new List in catalogue order.
            // The list holds the same RoomActivityType instances as the catalogue, so changing an
            // entry's property affects every list that contains it. A category that no entry names
            // gives an empty list. Every entry sets Categories, which keeps Contains from running
            // on null.
            return activityTypes.Where(t => t.Categories.Contains(category)).ToList();
        }

        /// <summary>
        /// Typy činností podle EN 12464-1
        /// </summary>
        public static readonly List<RoomActivityType> activityTypes = new List<RoomActivityType>
        {
            new RoomActivityType
            {
                // Order in this list sets the order of the choices and the constructor's default
                // selection. No entry sets MaintenanceFactor or WorkPlaneHeight, so both stay
                // null, and IncludeFloor and IncludeUGR keep their defaults of false and true. The
                // field is readonly, but the List itself and its entries can still be changed at
                // run time.
                Code = "office",
                DisplayName = "Kancelář obecně",
                RequiredLux = 500,
                UniformityMin = 0.6,
                MaxUGR = 19,
                Categories = new[] { RoomCategory.Office }
            },
            new RoomActivityType
            {
                Code = "office_cad",
                DisplayName = "Kancelář s CAD/počítačovou prací",
                RequiredLux = 500,
                UniformityMin = 0.6,
                MaxUGR = 19,
                Categories = new[] { RoomCategory.Office }
            },
            new RoomActivityType
            {
                Code = "meeting",
                DisplayName = "Zasedací místnost, konference",
                RequiredLux = 500,
                UniformityMin = 0.6,
                MaxUGR = 19,
                Categories = new[] { RoomCategory.Office }
            },
            new RoomActivityType
            {
                Code = "archive",
                DisplayName = "Archiv, spisovna",
                RequiredLux = 200,
                UniformityMin = 0.4,
                MaxUGR = 25,
                Categories = new[] { RoomCategory.Office }
            },
            new RoomActivityType
            {
                Code = "open_office",
                DisplayName = "Open space (otevřená kancelář)",
                RequiredLux = 300,
                UniformityMin = 0.4,
                MaxUGR = 19,
                Categories = new[] { RoomCategory.Office }
            },
            new RoomActivityType
            {
                Code = "kitchen",
                DisplayName = "Kuchyň",
                RequiredLux = 300,
                UniformityMin = 0.6,
                MaxUGR = 22,
                Categories = new[] { RoomCategory.Office, RoomCategory.Commercial, RoomCategory.Healthcare }
            },
            new RoomActivityType
            {
                Code = "waiting",
                DisplayName = "Čekárna, vstup",
                RequiredLux = 200,
                UniformityMin = 0.4,
                MaxUGR = 22,
                Categories = new[] { RoomCategory.Office, RoomCategory.Commercial, RoomCategory.Healthcare }
            },
            new RoomActivityType
            {
                Code = "retail_sales",
                DisplayName = "Prodejní plocha",
                RequiredLux = 300,
                UniformityMin = 0.4,
                MaxUGR = 22,
                Categories = new[] { RoomCategory.Commercial }
            },
            new RoomActivityType
            {
                Code = "post_office",
                DisplayName = "Pošta, přepážka",
                RequiredLux = 500,
                UniformityMin = 0.6,
                MaxUGR = 19,
                Categories = new[] { RoomCategory.Commercial }
            },
            new RoomActivityType
            {
                Code = "drawing",
                DisplayName = "Kancelář s kreslením",
                RequiredLux = 750,
                UniformityMin = 0.6,
                MaxUGR = 0,
                Categories = new[] { RoomCategory.Commercial }
            },
            new RoomActivityType
            {
                Code = "restaurant",
                DisplayName = "Restaurace, kantýna",
                RequiredLux = 500,
                UniformityMin = 0.6,
                MaxUGR = 22,
                Categories = new[] { RoomCategory.Commercial }
            },
            new RoomActivityType
            {
                Code = "retail_stock",
                DisplayName = "Skladová místnost",
                RequiredLux = 200,
                UniformityMin = 0.4,
                MaxUGR = 25,
                Categories = new[] { RoomCategory.Commercial, RoomCategory.Industry }
            },
            new RoomActivityType
            {
                Code = "fine_assembly",
                DisplayName = "Jemná montáž, kontrola",
                RequiredLux = 500,
                UniformityMin = 0.6,
                MaxUGR = 22,
                Categories = new[] { RoomCategory.Industry }
            },
            new RoomActivityType
            {
                Code = "precision_work",
                DisplayName = "Přesná práce (montáž hodinek)",
                RequiredLux = 750,
                UniformityMin = 0.7,
                MaxUGR = 19,
                Categories = new[] { RoomCategory.Industry }
            },
            new RoomActivityType
            {
                Code = "workshop",
                DisplayName = "Dílna, montáž",
                RequiredLux = 300,
                UniformityMin = 0.6,
                MaxUGR = 22,
                Categories = new[] { RoomCategory.Industry }
            },
            new RoomActivityType
            {
                Code = "spray_booth_welding",
                DisplayName = "Svařovna, lakovna",
                RequiredLux = 300,
                UniformityMin = 0.4,
                MaxUGR = 22,
                Categories = new[] { RoomCategory.Industry }
            },
            new RoomActivityType
            {
                Code = "warehouse_rough",
                DisplayName = "Sklad (hrubá práce)",
                RequiredLux = 150,
                UniformityMin = 0.4,
                MaxUGR = 25,
                Categories = new[] { RoomCategory.Industry }
            },
            new RoomActivityType
            {
                Code = "patient_examination",
                DisplayName = "Vyšetřovna",
                RequiredLux = 500,
                UniformityMin = 0.6,
                MaxUGR = 19,
                Categories = new[] { RoomCategory.Healthcare }
            },
            new RoomActivityType
            {
                Code = "library_study",
                DisplayName = "Čítárna, studovna",
                RequiredLux = 500,
                UniformityMin = 0.6,
                MaxUGR = 19,
                Categories = new[] { RoomCategory.Healthcare }
            },
            new RoomActivityType
            {
                Code = "patient_icu",
                DisplayName = "JIP, intenzivní péče",
                RequiredLux = 1000,
                UniformityMin = 0.6,
                MaxUGR = 19,
                Categories = new[] { RoomCategory.Healthcare }
            },
            new RoomActivityType
            {
                Code = "patient_ward",
                DisplayName = "Pokoj pacienta nemocnice",
                RequiredLux = 300,
                UniformityMin = 0.6,
                MaxUGR = 19,
                Categories = new[] { RoomCategory.Healthcare }
            },
            new RoomActivityType
            {
                Code = "bedroom_general",
                DisplayName = "Ložnice (domácnost)",
                RequiredLux = 100,
                UniformityMin = 0.4,
                MaxUGR = 19,
                Categories = new[] { RoomCategory.Healthcare }
            },
            new RoomActivityType
            {
                Code = "corridor",
                DisplayName = "Chodba v nemocnici/škole",
                RequiredLux = 300,
                UniformityMin = 0.6,
                MaxUGR = 19,
                Categories = new[] { RoomCategory.Healthcare }
            },
            new RoomActivityType
            {
                Code = "court",
                DisplayName = "Soud, jednací síň",
                RequiredLux = 500,
                UniformityMin = 0.6,
                MaxUGR = 19,
                Categories = new[] { RoomCategory.Healthcare }
            },
            new RoomActivityType
            {
                Code = "corridor_main",
                DisplayName = "Hlavní chodba (široká)",
                RequiredLux = 200,
                UniformityMin = 0.4,
                MaxUGR = 22,
                Categories = new[] { RoomCategory.Healthcare }
            },
            new RoomActivityType
            {
                Code = "corridor_access",
                DisplayName = "Přístupová chodba",
                RequiredLux = 300,
                UniformityMin = 0.6,
                MaxUGR = 22,
                Categories = new[] { RoomCategory.Healthcare }
            },
            new RoomActivityType
            {
                Code = "circulation",
                DisplayName = "Komunikace, schodiště",
                RequiredLux = 150,
                UniformityMin = 0.4,
                MaxUGR = 22,
                Categories = new[] { RoomCategory.Healthcare }
            },
            new RoomActivityType
            {
                Code = "classroom",
                DisplayName = "Učebna",
                RequiredLux = 500,
                UniformityMin = 0.6,
                MaxUGR = 19,
                Categories = new[] { RoomCategory.Healthcare }
            },
            new RoomActivityType
            {
                Code = "art_room",
                DisplayName = "Učebna kreslení a tisku (výtvarná)",
                RequiredLux = 500,
                UniformityMin = 0.6,
                MaxUGR = 19,
                Categories = new[] { RoomCategory.Healthcare }
            },
            new RoomActivityType
            {
                Code = "corridor_not_accessed",
                DisplayName = "Nepristupná chodba",
                RequiredLux = 100,
                UniformityMin = 0.4,
                MaxUGR = 28,
                Categories = new[] { RoomCategory.Office, RoomCategory.Commercial, RoomCategory.Industry, RoomCategory.Healthcare }
            },
            new RoomActivityType
            {
                Code = "cold_storage",
                DisplayName = "Chladírna",
                RequiredLux = 150,
                UniformityMin = 0.4,
                MaxUGR = 25,
                Categories = new[] { RoomCategory.Office, RoomCategory.Commercial, RoomCategory.Industry, RoomCategory.Healthcare }
            },
            new RoomActivityType
            {
                Code = "living_general",
                DisplayName = "Obytný pokoj (obecně)",
                RequiredLux = 200,
                UniformityMin = 0.4,
                MaxUGR = 25,
                Categories = new[] { RoomCategory.Office, RoomCategory.Commercial, RoomCategory.Industry, RoomCategory.Healthcare }
            },
            new RoomActivityType
            {
                Code = "warehouse_easy",
                DisplayName = "Sklad (lehká práce)",
                RequiredLux = 200,
                UniformityMin = 0.4,
                MaxUGR = 25,
                Categories = new[] { RoomCategory.Office, RoomCategory.Commercial, RoomCategory.Industry, RoomCategory.Healthcare }
            },
            new RoomActivityType
            {
                Code = "kitchen_domestic",
                DisplayName = "Kuchyň (domácnost)",
                RequiredLux = 75,
                UniformityMin = 0.4,
                MaxUGR = 25,
                Categories = new[] { RoomCategory.Office, RoomCategory.Commercial, RoomCategory.Industry, RoomCategory.Healthcare }
            },

            // === VLASTNÍ ===
            new RoomActivityType
            {
                Code = "custom",
                DisplayName = "Vlastní požadovaná úroveň",
                RequiredLux = 300,
                UniformityMin = 0.6,
                MaxUGR = 0,
                Categories = new[] { RoomCategory.Office, RoomCategory.Commercial, RoomCategory.Industry, RoomCategory.Healthcare }
            },
        };
    }

    /// <summary>
    /// Category tags used only to filter the activity catalogue; Office, the first member, has
    /// value 0 and is therefore default(RoomCategory).
    /// </summary>
    public enum RoomCategory
    {
        Office,
        Commercial,
        Industry,
        Healthcare
    }
}
