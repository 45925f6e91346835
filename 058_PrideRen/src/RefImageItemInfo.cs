namespace PrideRen {
    using TorlafenCore;
    /// <summary>
    /// Wraps a single TorlafenRefImage so it can be passed around as one item; it holds the
    /// reference, not a copy.
    /// </summary>
    public class RefImageItemInfo {
        TorlafenRefImage datum;

        public TorlafenRefImage Datum { // read-write property
            get {
                return datum;
            }
            set {
                datum = value;
            }
        }

        public RefImageItemInfo(TorlafenRefImage datum) {
            this.Datum = datum;
        }

    }
}
