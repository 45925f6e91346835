namespace QuanoLix
{
    /// <summary>
    ///  Класс графического объекта - замкнутый полигон
    /// </summary>
    public class AlfaDiagramPolygon : AlfaDiagramLine
    {
        /// <summary>
        /// Ресурс объекта, используемый при создании объекта
        /// </summary>
        public static AlfaDiagramObjectCreateAction CreateAction
        {
            get
            {
                return new AlfaDiagramObjectCreateAction("Resources.Polygon.bmp", "Resources.Polygon.cur", AlfaDiagramObjectCreationSteps.Multiple, "Polygon");
            }
        }

        /// <summary>
        /// Имя объекта - Polygon
        /// </summary>
        public static string Name
        {
            get
            {
                return "Polygon";
            }
        }

        /// <summary>
        /// Короткое имя объекта - POL
        /// </summary>
        public static string ShortName
        {
            get
            {
                return "POL";
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public AlfaDiagramPolygon()
        {
        }

        /// <summary>
        /// Освобождает ресурсы, занятые объектом
        /// </summary>
        /// <param name="disposing"> истина, если освобождаются управляемые и неуправляемые ресурсы, ложь, если только неуправляемые</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region Свойства AlfaDiagramObject

        /// <summary>
        /// Имя объекта - Polygon
        /// </summary>
        public override string ObjectName
        {
            get
            {
                return Name;
            }
        }

        /// <summary>
        /// Короткое имя объекта - POL
        /// </summary>
        public override string ObjectNameShort
        {
            get
            {
                return ShortName;
            }
        }
        #endregion

        #region Свойства AlfaDiagramPolygon

        /// <summary>
        /// Контур объекта
        /// </summary>
        protected AlfaDiagramPolygonShape PolygonShape
        {
            get
            {
                return (AlfaDiagramPolygonShape)shape;
            }
        }

        /// <summary>
        /// Тип закраски фона объекта
        /// </summary>
        public DiagramShapeBackBrushType BackBrushType
        {
            get
            {
                return Shape.BackBrushType;
            }
            set
            {
                Shape.BackBrushType = value;
            }
        }

        /// <summary>
        /// Параметры закраски фона объекта
        /// </summary>
        public DiagramShapeBackBrushDef BackBrushDef
        {
            get
            {
                return Shape.BackBrushDef;
            }
            set
            {
                Shape.BackBrushDef = value;
            }
        }
        #endregion

        #region Методы AlfaDiagramObject

        /// <summary>
        /// Тип дескриптора графического объекта
        /// </summary>
        public override string GetObjectDescriptor()
        {
            return GetDescriptorTypeString("AlfaDiagramPolygonDescriptor");
        }

        /// <summary>
        /// Тип дескриптора графического объекта в дизайне
        /// </summary>
        public override string GetDesignObjectDescriptor()
        {
            return GetDesignDescriptorTypeString("AlfaDesignDiagramPolygonDescriptor");
        }

        /// <summary>
        /// Префикс уникального имени для графического объекта в дизайне
        /// </summary>
        public override string GetDesignNamePrefix()
        {
            return "Polygon";
        }

        /// <summary>
        /// Создает контур объекта
        /// </summary>
        /// <returns>Контур объекта</returns>
        protected override AlfaDiagramObjectShape CreateShape()
        {
            return new AlfaDiagramPolygonShape();
        }
        #endregion


        /// <summary>
        /// Начинает процесс изменения объекта
        /// </summary>
        /// <param name="anAction">Действие, выполняемое при изменении объекта</param>
        /// <param name="point">Точка в логических координатах, вызвавшая начало действия</param>
        public override void StartResize(AlfaDiagramObjectAction anAction, AlfaDPoint point)
        {
            // Vertex list of the shape; inserting a break point below changes this same list, so
            // the neighbours read after it include the new vertex.
            AlfaDPointArray points = LineShape.Points;
            action = anAction;
            actionComplete = false;

            // For an inserted break point, resizedPoint first holds the index of the vertex that
            // starts the clicked edge. It is moved one step on and the new vertex goes in at that
            // slot, so it lands between the two ends of the edge. Example: click on the edge from
            // vertex 2 to vertex 3, the new vertex becomes index 3 and the old vertex 3 shifts to
            // 4.
            if (action == StandardDiagramObjectActions.InsertBreakPoint)
            {
                resizedPoint++;
                points.Insert(resizedPoint, point);
            }

            int resPnt = resizedPoint;

            // opPoints always ends up with three points: the previous vertex, the vertex being
            // moved and the next vertex. Being closed, the polygon wraps around at both ends of
            // the list.
            opPoints.Clear();

            // The first vertex takes the last vertex as its previous neighbour. At least two
            // vertices are needed here, or index 1 is out of range.
            if (resPnt == 0)
            {
                opPoints.Add(points[points.Count - 1]);
                opPoints.Add(points[0]);
                opPoints.Add(points[1]);
            }
            else if (resPnt == points.Count - 1)
            {
                // The last vertex takes the first vertex as its next neighbour.
                opPoints.Add(points[resPnt - 1]);
                opPoints.Add(points[resPnt]);
                opPoints.Add(points[0]);
            }
            else
            {
                opPoints.Add(points[resPnt - 1]);
                opPoints.Add(points[resPnt]);
                opPoints.Add(points[resPnt + 1]);
            }
        }

    } //AlfaDiagramPolygon
}
