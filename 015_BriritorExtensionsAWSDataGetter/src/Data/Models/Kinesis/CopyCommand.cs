/*
 * Holds three string settings, copy options plus a table name and its column list, taken from one
 * JSON object by ReadJson; keys missing from the input leave null.
 */
using QuanoLix;
using System;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis
{
    public class CopyCommand
    {
        public string CopyOptions { get; set; }
        public string DataTableColumns { get; set; }
        public string DataTableName { get; set; }


        #region Json read methods

        public void ReadJson(AlfaJsonReader reader)
        {
            int parentDepth = reader.Depth;

            // The depth check lets end tokens of deeper nested objects pass; only the end at the
            // entry depth, or running out of input, stops the loop.
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != parentDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLower())
                    {
                        case "copyoptions":
                            CopyOptions = reader.ReadAsString();
                            break;
                        case "datatablecolumns":
                            DataTableColumns = reader.ReadAsString();
                            break;
                        case "datatablename":
                            DataTableName = reader.ReadAsString();
                            break;
                    }
                }
            }
        }
        #endregion
    }
}
