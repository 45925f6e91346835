using Newtonsoft.Json;

namespace AlfaCore.AlfaDataSetImplementation
{
    public partial class DatasetClientSideStateInternal
    {
        /// <summary>
        /// An independent copy, made by a JSON round trip, so that normalizing the copy never
        /// touches this state (columns, child levels and filters included). The persistent-storage
        /// flag is lifted during the round trip so that selection and focus are copied too.
        /// </summary>
        public DatasetClientSideStateInternal DeepCopy()
        {
            bool forStorage = SerializingForPersistentStorage;
            SerializingForPersistentStorage = false;
            try
            {
                DatasetClientSideStateInternal copy = JsonConvert.DeserializeObject<DatasetClientSideStateInternal>(JsonConvert.SerializeObject(this));
                copy.SerializingForPersistentStorage = forStorage;
                return copy;
            }
            finally
            {
                SerializingForPersistentStorage = forStorage;
            }
        }

        /// <summary>
        /// A copy made by a plain JSON round trip (QuanoLix.JsonUtils.CopyViaSerialization, as
        /// DataWorkbenchConfigurationHelper copies states); unlike DeepCopy it keeps the
        /// serialization flags as they are, so storage-only members follow them.
        /// </summary>
        public DatasetClientSideStateInternal CopyViaSerialization()
        {
            return QuanoLix.JsonUtils.CopyViaSerialization(this);
        }
    }
}
