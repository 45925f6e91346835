/*
 * Reads two advanced domain options from a JSON object through AlfaJsonReader. Property names are
 * lowered before matching, so the match ignores case, and other properties are ignored.
 */
using System;
using QuanoLix;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Elasticsearch
{
    public class AdvancedOptions
    {
        public bool? RestActionMulti_AllowExplicitIndex { get; set; }

        public string IndicesFielddataCacheSize { get; set; }
 
        public void ReadJson(AlfaJsonReader reader)
        {
            var entryDepth = reader.Depth;

            // Stops at the first object end reported at the depth recorded on entry, or when Read
            // returns false at the end of input.
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != entryDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLower())
                    {
                        case "rest.action.multi.allow_explicit_index":
                            RestActionMulti_AllowExplicitIndex = reader.ReadAsBoolean();
                            break;

                        case "indices.fielddata.cache.size":
                            IndicesFielddataCacheSize = reader.ReadAsString();
                            break;
                    }
                }
            }
        }
    }
}
