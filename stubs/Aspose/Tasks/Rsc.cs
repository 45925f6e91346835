// Stand-in for Aspose.Tasks.Rsc and Asn (paid licence, not to use): the resource and assignment property keys this product uses.
namespace Aspose.Tasks
{
    public static class Rsc
    {
        public static readonly Key<RscKey> Uid = new Key<RscKey>(RscKey.Uid);

        public static readonly Key<RscKey> Id = new Key<RscKey>(RscKey.Id);

        public static readonly Key<RscKey> Name = new Key<RscKey>(RscKey.Name);
    }

    public static class Asn
    {
        public static readonly Key<AsnKey> Uid = new Key<AsnKey>(AsnKey.Uid);

        public static readonly Key<AsnKey> Task = new Key<AsnKey>(AsnKey.Task);

        public static readonly Key<AsnKey> Resource = new Key<AsnKey>(AsnKey.Resource);

        public static readonly Key<AsnKey> Units = new Key<AsnKey>(AsnKey.Units);
    }
}
