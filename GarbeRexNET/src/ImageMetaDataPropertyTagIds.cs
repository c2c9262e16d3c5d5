namespace GarbeRex.NET {
    /// <summary>
    /// Ids of the image property tags.
    /// </summary>
    public enum ImageMetaDataPropertyTagIds {
        DocumentName = 0x010D,
        ImageDescription = 0x010E,
        EquipMake = 0x010F,
        EquipModel = 0x0110,
        Orientation = 0x0112,
        SoftwareUsed = 0x0131,
        DateTime = 0x0132,
        Artist = 0x013B,
        ExifExposureTime = 0x829A,
        ExifFNumber = 0x829D,
        ExifShutterSpeed = 0x9201,
    }

    /// <summary>
    /// Value types of the image property tags.
    /// </summary>
    public enum ImageMetaDataPropertyTagType {
        BYTE = 1,
        ASCII = 2,
        SHORT = 3,
        LONG = 4,
        RATIONAL = 5,
        UNDEFINED = 7,
        SSHORT = 8,
        SLONG = 9,
        SRATIONAL = 10,
    }
}
