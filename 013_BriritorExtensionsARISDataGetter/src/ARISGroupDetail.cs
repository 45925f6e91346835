namespace Briritor.Extensions.ARISDataGetter
{
    /// <summary>
    /// One group of the ARIS database as the data getter keeps it: its name, its guid and the guid
    /// of the group it lies in, through which the group tree is walked.
    /// </summary>
    public class ARISGroupDetail
    {
        public string GroupName { get; set; }
        public string GroupGuid { get; set; }
        public string ParentGroupGuid { get; set; }
    }
}
