namespace AlfaCore
{
    /// <summary>
    /// Lifecycle of one object as shown in the lifecycle editor: the object's active period, its
    /// phases and the span of years the editor shows.
    /// </summary>
    public class ObjectPhaseContainer
    {
        private ObjectPhaseArray phases = new ObjectPhaseArray();
        private ObjectPhase activePhase = new ObjectPhase();
        private string caption = "";
        private bool keepPhaseDuration;
        private int viewPortStart;
        private int viewPortEnd;

        public ObjectPhaseContainer()
        {
        }

        public ObjectPhaseArray Phases
        {
            get { return this.phases; }
        }

        /// <summary>
        /// The object's own active period (its start and end dates).
        /// </summary>
        public ObjectPhase ActivePhase
        {
            get { return this.activePhase; }
            set { this.activePhase = value; }
        }

        public string Caption
        {
            get { return this.caption; }
            set { this.caption = value ?? ""; }
        }

        /// <summary>
        /// True when moving a phase in the editor keeps its duration instead of stretching it.
        /// </summary>
        public bool KeepPhaseDuration
        {
            get { return this.keepPhaseDuration; }
            set { this.keepPhaseDuration = value; }
        }

        /// <summary>
        /// First year shown.
        /// </summary>
        public int ViewPortStart
        {
            get { return this.viewPortStart; }
        }

        /// <summary>
        /// Year the shown span ends at (exclusive).
        /// </summary>
        public int ViewPortEnd
        {
            get { return this.viewPortEnd; }
        }

        /// <summary>
        /// Sets the span of years shown; the bounds are swapped when given in reverse order.
        /// </summary>
        public void SetViewPort(int aStartYear, int anEndYear)
        {
            if (aStartYear > anEndYear)
            {
                int tmp = aStartYear;
                aStartYear = anEndYear;
                anEndYear = tmp;
            }
            this.viewPortStart = aStartYear;
            this.viewPortEnd = anEndYear;
        }
    }
}
