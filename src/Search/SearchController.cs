/*
 * Runs archive searches for the host and handles the open and delete menu entries for one found
 * document. ExecuteSearch picks the search form named by the search item's caption, or else the
 * first form. It turns the address scope into a list of address IDs and runs one form search per
 * ID within the date range, merging the hits by identifier. FindAddressField looks in the stored
 * document configurations that use that form for a field filled from the keyword Adressen.ID; if
 * none exists, the address restriction is dropped. Failures are logged, and the hits collected so
 * far are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cobra.Common.DocumentManagement;
using velneVo.ELO;

namespace velneVo.Search
{
    /// <summary>
    /// Searches the archive for the host: the search item names the archive search form, the
    /// address scope picks the addresses whose documents are wanted, and the dates bound the
    /// document date. Menu items act on one found document.
    /// </summary>
    internal class SearchController : LogicController
    {
        /// <summary>
        /// Both menu builders and ExecuteSearchMenuItem use these constants, so the shown names and
        /// the dispatched names stay the same.
        /// </summary>
        private const string MenuOpen = "Öffnen";
        private const string MenuDelete = "Löschen";

        public IEnumerable<MenuItem> GetSearchToolbarItems()
        {
            return new List<MenuItem> { new MenuItem { Name = MenuOpen } };
        }

        public IEnumerable<MenuItem> GetSearchContextMenu(ISearchResultItem searchResult)
        {
            return new List<MenuItem> { new MenuItem { Name = MenuOpen }, new MenuItem { Name = MenuDelete } };
        }

        public void ExecuteSearchMenuItem(string menuItemName, ISearchResultItem searchResult)
        {
            // A missing result item is only logged; nothing is opened or deleted.
            if (searchResult == null)
            {
                FLogger.Error("Für den Menüeintrag " + menuItemName + " wurde kein Dokument übergeben.");
                return;
            }
            switch (menuItemName)
            {
                case MenuOpen:
                    OpenDocument(searchResult.Identifier);
                    break;
                case MenuDelete:
                    DeleteDocument(searchResult.Identifier);
                    break;
                default:
                    FLogger.Error("Unbekannter Menüeintrag " + menuItemName);
                    break;
            }
        }

        public IQueryResult ExecuteSearch(SearchItem search, AdressScope scope, DateTime from, DateTime to, ICurrentViewData addressInfo, IEnumerable<Address> addresses)
        {
            var items = new List<ISearchResultItem>();
            try
            {
                var forms = FELOController.GetSearchForms() ?? new List<MaskEntry>();
                // If no form name equals the caption, the first form is used, so a renamed search
                // item still searches instead of failing.
                var form = forms.FirstOrDefault(f => f.Name == search.Caption) ?? forms.FirstOrDefault();
                if (form == null)
                {
                    FLogger.Error("Es wurde keine ELO Suchmaske gefunden.");
                    return new QueryResult(items);
                }

                // The address IDs to search for; null stands for no address restriction.
                var addressIds = new List<string>();
                // A CurrentAddress scope with no current address, and a SelectedAddresses scope
                // with a null list, both fall through to one unrestricted search. An empty
                // selection adds no IDs, so no search runs and the result is empty.
                if (scope == AdressScope.CurrentAddress && addressInfo?.CurrentAddress != null)
                    addressIds.Add(addressInfo.CurrentAddress.ID.ToString());
                else if (scope == AdressScope.SelectedAddresses && addresses != null)
                    addressIds.AddRange(addresses.Select(a => a.ID.ToString()));
                else
                    addressIds.Add(null);

                int addressField = FindAddressField(form.ID);
                // Without an address field, several selected addresses collapse into one search
                // without an address, which applies only the date range.
                if (addressIds.Any(id => id != null) && addressField < 0)
                {
                    FLogger.Warn("Die Suchmaske " + form.Name + " hat kein Feld Adressen.ID, es wird ohne Adresse gesucht.");
                    addressIds = new List<string> { null };
                }

                foreach (var addressId in addressIds)
                {
                    // A new mask is built for each address, so one address value never carries
                    // over into the next search.
                    var mask = new Mask { ID = form.ID, DocDate = from, DocDateTo = to };
                    if (addressId != null)
                    {
                        mask.IniMaskLine(addressField);
                        mask.MaskLinesList[addressField].Value = addressId;
                    }
                    var hits = FELOController.Search(mask);
                    // A failed search is logged and the loop goes on with the remaining addresses.
                    if (hits == null)
                        FLogger.Error("Die ELO-Suche ist fehlgeschlagen.");
                    else
                        items.AddRange(hits.Where(hit => !items.Any(item => item.Identifier == hit.Identifier)));
                }
            }
            catch (Exception ex)
            {
                // Hits gathered before the exception are still returned.
                FLogger.Error("Es ist ein unerwarteter Fehler bei der Suche aufgetreten.", ex);
            }
            return new QueryResult(items);
        }

        /// <summary>
        /// The field of the search form that a document configuration fills from the keyword
        /// Adressen.ID, or -1.
        /// </summary>
        private int FindAddressField(int maskId)
        {
            // Only configurations whose mask is this search form count; the first matching field
            // of the first such configuration wins.
            foreach (var config in FProviderSettings.DocumentConfigurations.DocumentConfiguations.Values.Where(c => c.Mask != null && c.Mask.ID == maskId))
            {
                for (int i = 0; i < ELOController.MaxFieldNo; i++)
                {
                    var line = config.Mask.MaskLinesList[i];
                    // KeywordName is used, or else LogicalKeywordName. Comparison ignores case, so
                    // "adressen.id" matches, and empty lines are skipped.
                    if (line != null && (line.KeywordName ?? line.LogicalKeywordName ?? "").ToUpper() == "ADRESSEN.ID")
                        return i;
                }
            }
            return -1;
        }
    }
}
