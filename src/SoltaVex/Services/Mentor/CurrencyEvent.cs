/*
 * Builds one analytics event of type "currency" that lists the gains and spends of a single
 * transaction. Callers make one CurrencyEvent, call AddCurrencyIn and AddCurrencyOut any number of
 * times, then hand it to Mentor, which calls AddEventData to put both lists in the event's data.
 */
using System.Collections;

namespace SoltaVex.Services.Mentor
{
    /// <summary>
    /// Currency gained and spent in one transaction. Each AddCurrencyIn/AddCurrencyOut adds one entry
    /// to the "currency_in" or "currency_out" list; null strings are sent as empty.
    /// </summary>
    public class CurrencyEvent : MentorEvent
    {
        /// <summary>
        /// Each element is a Hashtable built by CreateEntry, kept in the order the entries were
        /// added.
        /// </summary>
        protected ArrayList _currencyIn = new ArrayList();
        protected ArrayList _currencyOut = new ArrayList();

        public CurrencyEvent() : base("currency")
        {
        }

        public void AddCurrencyIn(string currency, int amount, string source, string sourceDetail, string itemId, string itemType, string itemName, int itemQuantity, int itemLevel, string currencyType)
        {
            _currencyIn.Add(CreateEntry(currency, amount, source, sourceDetail, itemId, itemType, itemName, itemQuantity, itemLevel, currencyType));
        }

        public void AddCurrencyOut(string currency, int amount, string source, string sourceDetail, string itemId, string itemType, string itemName, int itemQuantity, int itemLevel, string currencyType)
        {
            _currencyOut.Add(CreateEntry(currency, amount, source, sourceDetail, itemId, itemType, itemName, itemQuantity, itemLevel, currencyType));
        }

        public override void AddEventData(Hashtable data)
        {
            base.AddEventData(data);
            // The lists themselves go into the table, so an entry added after this call still
            // shows in that data.
            data["currency_in"] = _currencyIn;
            data["currency_out"] = _currencyOut;
        }

        /// <summary>
        /// Amount, itemQuantity and itemLevel are stored as given, with no range check, so zero or
        /// negative values pass through.
        /// </summary>
        private static Hashtable CreateEntry(string currency, int amount, string source, string sourceDetail, string itemId, string itemType, string itemName, int itemQuantity, int itemLevel, string currencyType)
        {
            Hashtable entry = new Hashtable();
            entry["currency"] = currency ?? string.Empty;
            entry["amount"] = amount;
            entry["source"] = source ?? string.Empty;
            entry["source_detail"] = sourceDetail ?? string.Empty;
            entry["item_id"] = itemId ?? string.Empty;
            entry["item_type"] = itemType ?? string.Empty;
            entry["item_name"] = itemName ?? string.Empty;
            entry["item_quantity"] = itemQuantity;
            entry["item_level"] = itemLevel;
            entry["currency_type"] = currencyType ?? string.Empty;
            return entry;
        }
    }
}
