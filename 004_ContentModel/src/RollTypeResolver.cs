/*
 * Maps RollType values to display labels and back; the four labels must match exactly between the
 * two switches.
 */
using System;
using System.Collections.Generic;

namespace ContentModel
{
	public static class RollTypeResolver
	{
        public static string GetName(RollType rollType)
        {
            switch(rollType)
            {
                case RollType.Type1:
                    return "Power vs. Threshold";

                case RollType.Type2:
                    return "Power vs. Target Roll";

                case RollType.Type3:
                    return "Initiator Roll vs. Target Roll";

                case RollType.Type4:
                    return "Initiator Roll vs. Threshold";
            }

            // Any value outside the four cases gives an empty label.
            return "";
		}

        public static RollType GetEnumByName(string rollTypeName)
        {
            switch(rollTypeName)
            {
                case "Power vs. Threshold":
                    return RollType.Type1;

                case "Power vs. Target Roll":
                    return RollType.Type2;

                case "Initiator Roll vs. Target Roll":
                    return RollType.Type3;

                case "Initiator Roll vs. Threshold":
                    return RollType.Type4;
            }

            // A string that is not one of the labels is parsed as an enum member name, such as
            // "Type2". Enum.Parse throws ArgumentException for anything else.
            return (RollType)Enum.Parse(typeof(RollType), rollTypeName);
        }

        public static string[] GetNames()
        {
            List<string> list = new List<string>();
            string[] names = Enum.GetNames(typeof(RollType));
            foreach(string item in names)
            {
                // Labels come out in the enum's declared order; any member without a case in
                // GetName contributes an empty string.
                list.Add(GetName((RollType)Enum.Parse(typeof(RollType), item)));
            }

            return list.ToArray();
        }
    }
}
