/*
 * Pool layout for a diagram node: caption, column list, title and lane text settings, and grid pen
 * values. Default returns a new instance on every read, with TitlePosition "Top" and both text
 * heights at 10. It leaves Columns, LaneTextAttr and the grid pen values null.
 */
using System;
using System.Collections.Generic;

namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    public class DPool
    {
        public String Caption { get; set; }

        public List<DPoolColumn> Columns { get; set; }

        public string TitleColor { get; set; }

        public string TitlePosition { get; set; }

        public DTextAttributes LaneTextAttr { get; set; }

        public int? PoolTextHeight { get; set; }

        public int? LaneTextHeight { get; set; }

        public int? GridPenWidth { get; set; }

        public int? GridPenStyle { get; set; }

        public static DPool Default { get {
            return new DPool {
                TitlePosition = "Top",
                PoolTextHeight = 10,
                LaneTextHeight = 10
            };
        } }
    }
}
