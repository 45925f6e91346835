/*
 * Extends the autocomplete model with data-source options and an item list that starts empty, so
 * the list is only null if reassigned.
 */
using DevExtreme.AspNet.Mvc;
using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels
{
    public class DxSearchBoxClientModel : TalleRia.Models.ClientContentModels.DxAutocomplete.DxAutoCompleteClientModel
    {
        public DxDataSourceClientModel DataSourceOptions { get; set; }

        public List<DxSearchBoxItemClientModel> DataSource { get; set; } = new List<DxSearchBoxItemClientModel>();
    }
}
