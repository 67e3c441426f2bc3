/*
 * Helpers that read one property from a JSON token and convert it, returning a fallback when the
 * key is absent: null for ToObject, the given default for ToEnum, 0 for ToInt and false for
 * ToBool.
 */
using Newtonsoft.Json.Linq;

namespace Suitcase.Utils
{
  public static class JTokenUtils
  {  
    public static T ToObject<T>(JToken json, string propname)
      where T : class
    {
      T value = default(T);
      // Only a missing key takes the fallback; a value that is present but cannot be converted to
      // T makes ToObject throw.
      var jsonValue = json[propname];
      if (jsonValue != null)
      {
        value = jsonValue.ToObject<T>();
      }

      return value;
    }

    // Converts a json value to an enum.
    //
    // jsonValue is assumed to have a int value corresponding to the enum
    //
    public static T ToEnum<T>(JToken json, string propname, T defaultValue)
    {
      // Has no class constraint, so T can be an enum and the caller supplies the fallback.
      T value = defaultValue;
      var jsonValue = json[propname];
      if (jsonValue != null)
      {
        value = jsonValue.ToObject<T>();
      }

      return value;
    }

    public static int ToInt(JToken json, string propname)
    {
      int value = 0;
      var jsonValue = json[propname];
      if (jsonValue != null)
      {
        value = jsonValue.ToObject<int>();
      }
      return value;
    }

    public static bool ToBool(JToken json, string propname)
    {
      bool value = false;
      var jsonValue = json[propname];
      if (jsonValue != null)
      {
        value = jsonValue.ToObject<bool>();
      }

      return value;
    }

  } // end of class JTokenUtils
}
