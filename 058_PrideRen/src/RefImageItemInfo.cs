namespace PrideRen {
    using AlfaCore;
    /// <summary>
    /// Wraps a single TorlafenRefImage so it can be passed around as one item; it holds the
    /// reference, not a copy.
    /// </summary>
    public class RefImageItemInfo {
        AlfaRefImage datum;

        public AlfaRefImage Datum { // read-write property
            get {
                return datum;
            }
            set {
                datum = value;
            }
        }

        public RefImageItemInfo(AlfaRefImage datum) {
            this.Datum = datum;
        }

    }
}
