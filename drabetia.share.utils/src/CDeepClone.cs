using Newtonsoft.Json;

namespace drabetia.share.utils
{
  public static class CDeepClone
  {
    /// <summary>
    /// Copies through a JSON round trip, so only members Newtonsoft.Json serializes survive;
    /// Replace keeps constructor-filled collections from being appended to.
    /// </summary>
    public static T DeepClone<T>(T source)
    {
      // Don't serialize a null object, simply return the default for that object
      if (ReferenceEquals(source, null))
      {
        return default(T);
      }
      JsonSerializerSettings jsonSettings = new JsonSerializerSettings() { ObjectCreationHandling = ObjectCreationHandling.Replace };
      return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source),jsonSettings);
    }
  }
}
