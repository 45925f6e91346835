// Stand-in for the syntax-editor framework's ClassificationType: only the members the project calls.
namespace QuaneniaSoftware.Text.Implementation
{
    public class ClassificationType : IClassificationType
    {
        public ClassificationType(string key, string description)
        {
            this.Key = key;
            this.Description = description;
        }

        public string Key { get; private set; }

        public string Description { get; private set; }

        public override string ToString()
        {
            return this.Description ?? this.Key;
        }
    }
}
