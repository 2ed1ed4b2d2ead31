/*
 * Parses strings into float, double, int, long and bool using the invariant culture, so results
 * don't depend on the device's locale. On failure each parser falls back to a caller-supplied
 * default. The plain methods call the matching Try method and drop its success flag, so a result
 * equal to the default may be either parsed or a fallback.
 */
using System;
using System.Globalization;

public static class FParse {
  public static float Float(string str, float defaultVal = 0f) {
    float val;
    TryFloat(str, out val, defaultVal);
    return val;
  }

  /// <summary>
  /// The default 0f is a float literal that is widened to double.
  /// </summary>
  public static double Double(string str, double defaultVal = 0f) {
    double val;
    TryDouble(str, out val, defaultVal);
    return val;
  }

  public static int Int(string str, int defaultVal = 0) {
    int val;
    TryInt(str, out val, defaultVal);
    return val;
  }

  public static long Long(string str, long defaultVal = 0) {
    long val;
    TryLong(str, out val, defaultVal);
    return val;
  }

  public static bool Bool(string str, bool defaultVal = false) {
    bool val;
    TryBool(str, out val, defaultVal);
    return val;
  }

  public static bool TryFloat(string str, out float val, float defaultVal = 0f) {
    // Float plus AllowThousands under the invariant culture reads "1,234.5" as 1234.5, because a
    // comma is only a group separator here.
    if (Single.TryParse(str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val)) {
      return true;
    } else {
      // On failure, TryParse leaves zero in the out value, so the caller's default is written over
      // it.
      val = defaultVal;
      return false;
    }
  }

  public static bool TryDouble(string str, out double val, double defaultVal = 0.0) {
    if (double.TryParse(str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val))
      return true;

    val = defaultVal;
    return false;
  }

  public static bool TryInt(string str, out int val, int defaultVal = 0) {
    // AllowExponent lets "1e3" parse as 1000, and AllowThousands lets "1,000" parse too.
    if (Int32.TryParse(str, NumberStyles.Integer | NumberStyles.AllowThousands | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out val))
      return true;

    val = defaultVal;
    return false;
  }

  public static bool TryLong(string str, out long val, long defaultVal = 0) {
    if (Int64.TryParse(str, NumberStyles.Integer | NumberStyles.AllowThousands | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out val))
      return true;

    val = defaultVal;
    return false;
  }

  public static bool TryBool(string str, out bool val, bool defaultVal = false) {
    // Text forms "true" and "false" are tried first, then the integers 0 and 1; any other integer,
    // such as "2", gives the default and returns false.
    if (Boolean.TryParse(str, out val))
      return true;

    int intVal;
    if (Int32.TryParse(str, out intVal)) {
      if (intVal == 0) {
        val = false;
        return true;
      }

      if (intVal == 1) {
        val = true;
        return true;
      }
    }

    val = defaultVal;
    return false;
  }
}
