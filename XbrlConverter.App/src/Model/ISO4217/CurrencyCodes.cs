/*
 * Builds lookup tables once from three embedded XML resources (current ISO 4217 codes, withdrawn
 * codes with their withdrawal dates, and UTR units) and answers whether a currency code or unit is
 * known. The private constructor runs the three loaders in order and fills the dictionaries.
 * GetInstance creates the object on its first call and returns that same object afterwards.
 * Nothing shown changes the tables after construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace XbrlConverter.Model.ISO4217
{
    public class CurrencyCodes
    {
        /// <summary>
        /// Cached single instance, set by the first GetInstance call.
        /// </summary>
        private static CurrencyCodes instance;
        /// <summary>
        /// Maps an alphabetic code to its numeric code as text; when several entries share a code,
        /// only the first is kept.
        /// </summary>
        Dictionary<string, string> CurrentCurrencyCodes = new Dictionary<string, string>();
        /// <summary>
        /// Maps a withdrawn code to the last day of its latest withdrawal month; a code withdrawn
        /// several times keeps the latest date.
        /// </summary>
        Dictionary<string, DateTime> HistoryCurrencyCodes = new Dictionary<string, DateTime>();
        /// <summary>
        /// UTR units keyed by unit id plus unit namespace; the first entry for a key wins.
        /// </summary>
        Dictionary<XmlQualifiedName, Utr> UtrUnits = new Dictionary<XmlQualifiedName, Utr>();
        private CurrencyCodes()
        {
            {
                ISO_4217 currentCurrencies = LoadCurrentCurrencies();
                foreach (ISO_4217CcyNtry item in currentCurrencies.CcyTbl)
                {
                    if (!string.IsNullOrEmpty(item.Ccy))
                    {
                        if (!CurrentCurrencyCodes.ContainsKey(item.Ccy))
                        {
                            CurrentCurrencyCodes.Add(item.Ccy, item.CcyNbr.ToString());
                        }
                    }
                }
            }
            {
                ISO_4217Historical historicalCurrencies = LoadHistoricalCurrencies();
                foreach (ISO_4217HstrcCcyNtry item in historicalCurrencies.HstrcCcyTbl)
                {
                    // The date is computed before the empty-code check, so every entry's date text
                    // is parsed even when the entry is then skipped.
                    var wthdrwlDt = GetMaxWithdrawalDate(item.WthdrwlDt);
                    DateTime oldWthdrwlDt;
                    if (!string.IsNullOrEmpty(item.Ccy) && HistoryCurrencyCodes.TryGetValue(item.Ccy, out oldWthdrwlDt))
                    {
                        // Replaces the stored date only when this entry's withdrawal is later,
                        // e.g. entries "1990-12" and "2008-01" leave 31 Jan 2008.
                        if (oldWthdrwlDt < wthdrwlDt)
                        {
                            HistoryCurrencyCodes.Remove(item.Ccy);
                            HistoryCurrencyCodes.Add(item.Ccy, wthdrwlDt);
                        }
                    }
                    else if (!string.IsNullOrEmpty(item.Ccy))
                    {
                        // Entries with an empty code are skipped.
                        HistoryCurrencyCodes.Add(item.Ccy, wthdrwlDt);
                    }
                }
            }
            {
                utr utrs = LoadUtr();
                foreach (utrUnit item in utrs.units)
                {
                    DateTime? itemTypeDateTime = null;
                    // When the flag is false, the unit keeps a null date instead of DateTime's
                    // default value.
                    if (item.itemTypeDateSpecified)
                        itemTypeDateTime = item.itemTypeDate;

                    var utr = new Utr(item.id, item.unitId, item.unitName, item.nsUnit, item.itemType, item.nsItemType, itemTypeDateTime, item.numeratorItemType, item.nsNumeratorItemType, item.denominatorItemType, item.nsDenominatorItemType, item.symbol, item.definition, item.baseStandard, item.status, item.versionDate);
                    var key = new XmlQualifiedName(item.unitId, item.nsUnit);
                    if (!UtrUnits.ContainsKey(key))
                    {
                        UtrUnits.Add(key, utr);
                    }
                }
            }
        }
        /// <summary>
        /// Turns withdrawal text into the last day of its month. With a "to" range, only the part
        /// after "to" counts. "YYYY-MM" gives that month, "YYYY-YYYY" takes the second year with
        /// December, and a bare year gives December of that year. E.g. "2008-01" gives 31 Jan 2008
        /// and "1989-1990" gives 31 Dec 1990.
        /// </summary>
        private DateTime GetMaxWithdrawalDate(string dt)
        {
            // These defaults stay when the part after the dash has neither 2 nor 4 characters.
            var year = 3000;
            var month = 12;
            {
                var ms = dt;
                {
                    // E.g. "1999 to 2002-12" splits into "1999 " and " 2002-12"; int.Parse below
                    // accepts the leftover spaces.
                    var tos = dt.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    if (tos.Length > 1)
                    {
                        ms = tos[1];
                    }
                }
                var splts = ms.Split('-');
                if (splts.Length > 1)
                {
                    if (splts[1].Length == 2)
                    {
                        year = int.Parse(splts[0]);
                        month = int.Parse(splts[1]);
                    }
                    else if (splts[1].Length == 4)
                    {
                        year = int.Parse(splts[1]);
                    }
                }
                else
                {
                    year = int.Parse(ms);
                }
            }
            // The first of the month, plus one month, minus one day, gives the month's last day,
            // so leap years come out right: 2000-02 gives 29 Feb 2000.
            var result = new DateTime(year, month, 1);
            result = result.AddMonths(1);
            return result.AddDays(-1);
        }
        /// <summary>
        /// The first call pays for reading and deserialising all three resources.
        /// </summary>
        public static CurrencyCodes GetInstance()
        {
            if (instance == null)
            {
                instance = new CurrencyCodes();
            }
            return instance;
        }
        /// <summary>
        /// Each loader reads an embedded resource by its manifest name and deserialises it with
        /// XmlSerializer into the generated classes.
        /// </summary>
        public utr LoadUtr()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(utr));
            using (var aStream = typeof(utr).Assembly.GetManifestResourceStream("XbrlConverter.App.Assets.Files.utr.xml"))
            using (StreamReader bStream = new StreamReader(aStream))
            {
                return (utr)serializer.Deserialize(bStream);
            }
        }
        public ISO_4217Historical LoadHistoricalCurrencies()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ISO_4217Historical));
            using (var aStream = typeof(ISO_4217Historical).Assembly.GetManifestResourceStream("XbrlConverter.App.Assets.Files.list-three.xml"))
            using (StreamReader bStream = new StreamReader(aStream))
            {
                return (ISO_4217Historical)serializer.Deserialize(bStream);
            }

        }
        public ISO_4217 LoadCurrentCurrencies()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ISO_4217));
            using (var aStream = typeof(ISO_4217).Assembly.GetManifestResourceStream("XbrlConverter.App.Assets.Files.list-one.xml"))
            using (StreamReader bStream = new StreamReader(aStream))
            {
                return (ISO_4217)serializer.Deserialize(bStream);
            }
        }
        public bool CheckCurrencyCode(string code)
        {
            // True when the code is known as either a current or a withdrawn code, regardless of
            // any date.
            return CurrentCurrencyCodes.Keys.Contains(code) || HistoryCurrencyCodes.Keys.Contains(code);
        }
        /// <summary>
        /// A current code passes for any date; a withdrawn code passes only before its stored end
        /// date.
        /// </summary>
        public bool CheckCurrencyCodeForDate(string code, DateTime date)
        {
            if (CurrentCurrencyCodes.Keys.Contains(code))
            {
                return true;
            }
            DateTime validUntilDate;
            if (HistoryCurrencyCodes.TryGetValue(code, out validUntilDate))
            {
                // Compares strictly against midnight of the month's last day: with an end of 31
                // Jan 2008, 30 Jan passes but 31 Jan 00:00 fails.
                return validUntilDate > date;
            }
            return false;
        }
        public bool CheckUtrUnit(XmlQualifiedName unit)
        {
            // Matches on both local name and namespace, so the same unit id under another
            // namespace is not found.
            return UtrUnits.Keys.Contains(unit);
        }
    }
}
