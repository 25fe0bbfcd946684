/*
 * Classifies a file name into one of the ResType codes by extension, returning 0 when nothing
 * matches.
 */
using System;

public class ResType
{
    public static int CONFIG = 1;
    public static int IMAGE = 2;
    public static int XML_JSON_BYTES = 3;
    public static int SOUND = 4;
    public static int ASSETBUNDLE = 5;

    /// <summary>
    /// Matches substrings anywhere in the name, tested in this order, so "a.json.bundle" yields
    /// XML_JSON_BYTES and "x.abc" yields ASSETBUNDLE.
    /// </summary>
    public static int getType(string fileName)
    {
        if (fileName.IndexOf(".conf") != -1)
            return CONFIG;

        if (fileName.IndexOf(".png") != -1 || fileName.IndexOf(".jpg") != -1)
            return IMAGE;

        if (fileName.IndexOf(".xml") != -1 || fileName.IndexOf(".json") != -1 || fileName.IndexOf(".bytes") != -1)
            return XML_JSON_BYTES;

        if (fileName.IndexOf(".mp3") != -1)
            return SOUND;

        if (fileName.IndexOf(".bundle") != -1 || fileName.IndexOf(".ab") != -1)
            return ASSETBUNDLE;

        return 0;
    }
}
