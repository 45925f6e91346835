namespace MibeNor.Model.Response
{
    public class ResponseModelPart
    {
        /// <summary>
        /// Parts has no setter, so nested parts are added to this list. The list itself is never
        /// replaced and never null.
        /// </summary>
        private ResponseModelPartsArray _parts = new ResponseModelPartsArray();

        /// <summary>
        ///     The ID of the client's element, which associated to that ResponseModelPart instance.
        ///     Note that since Id is inhereted, and Parts are list of ResponseModelsParts, then
        ///     one element can have Ids and further sub-elements with their own Ids xonfigured
        /// </summary>
        public string Id { set; get; }

        public ResponseModelPartsArray Parts { get { return _parts; } }
        public bool IsOutOfBand { set; get; }
    }
}
