/*
 * Lets a type skip deserializing a member by declaring a public method named ShouldDeserialize
 * followed by the member name.
 */
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuanoLix;

public class AlfaShouldDeserializeContractResolver : DefaultContractResolver
{
    public static readonly AlfaShouldDeserializeContractResolver Instance = new AlfaShouldDeserializeContractResolver();

    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        var prop = base.CreateProperty(member, memberSerialization);

        var shouldDeserializeMethodInfo = member.DeclaringType.GetMethod("ShouldDeserialize" + member.Name);
        if (shouldDeserializeMethodInfo != null)
        {
            // The method is invoked by reflection with no arguments on the object being filled.
            // Its result must be a bool, or the cast throws.
            prop.ShouldDeserialize = o => (bool)shouldDeserializeMethodInfo.Invoke(o, null);
        } 
        return prop;
    }
}
