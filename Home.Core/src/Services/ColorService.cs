/*
 * Builds the app's fixed colour palette once per instance. The constructor parses the named UI
 * colours from hex strings and wraps twelve static device colours in DeviceColorItem objects to
 * form ColorSelectionList, the ordered set offered when choosing a device colour. Every setter is
 * private, so only construction assigns these values.
 */
using System.Collections.Generic;

using MvvmCross.Platform.UI;

using Home.Core.Services.Interfaces;
using Home.Core.Models;

namespace Home.Core.Services
{
    public class ColorService : IColorService
    {
        public ColorService()
        {
            // Each MvxColor.ParseHexString call turns a "#RRGGBB" string into a colour, and
            // several names share one value: Grey2 and Black both parse "#000000", and Green and
            // Green5 both parse "#96C8C3".
            Blue1 = MvxColor.ParseHexString("#006FBD");
            Blue2 = MvxColor.ParseHexString("#005996");
            Blue3 = MvxColor.ParseHexString("#003A64");
            Blue4 = MvxColor.ParseHexString("#ABCFF1");
            Green = MvxColor.ParseHexString("#96C8C3");
            Green1 = MvxColor.ParseHexString("#007C78");
            Green2 = MvxColor.ParseHexString("#00A9A2");
            Green3 = MvxColor.ParseHexString("#77C7C3");
            Green4 = MvxColor.ParseHexString("#E3F2E9");
            Green5 = MvxColor.ParseHexString("#96C8C3");
            Orange1 = MvxColor.ParseHexString("#E19B3C");
            Black = MvxColor.ParseHexString("#000000");
            White = MvxColor.ParseHexString("#FFFFFF");
            Grey1 = MvxColor.ParseHexString("#666666");
            Grey2 = MvxColor.ParseHexString("#000000");
            Grey3 = MvxColor.ParseHexString("#84909D");
            Grey4 = MvxColor.ParseHexString("#F0F0F0");
            Grey5 = MvxColor.ParseHexString("#FAFAFA");
            Grey6 = MvxColor.ParseHexString("#E4E4E4");
            Grey7 = MvxColor.ParseHexString("#1A1A18");
            Grey8 = MvxColor.ParseHexString("#88858D");
            Yellow = MvxColor.ParseHexString("#EEC88E");
            Yellow2 = MvxColor.ParseHexString("#FFEAD7");
            Red = MvxColor.ParseHexString("#EB495C");
            Red2 = MvxColor.ParseHexString("#FFADA0");

            // DemoModeColor is parsed from the same string as Orange1, so the two hold equal
            // colours but stay separate properties.
            DemoModeColor = MvxColor.ParseHexString("#E19B3C");

            // The list follows DeviceColor1 through DeviceColor12 in order, so index 0 wraps
            // DeviceColor1 and index 11 wraps DeviceColor12; each new instance builds its own list
            // from the same static fields.
            ColorSelectionList = new List<DeviceColorItem>()
            {
                new DeviceColorItem(DeviceColor1),
                new DeviceColorItem(DeviceColor2),
                new DeviceColorItem(DeviceColor3),
                new DeviceColorItem(DeviceColor4),
                new DeviceColorItem(DeviceColor5),
                new DeviceColorItem(DeviceColor6),
                new DeviceColorItem(DeviceColor7),
                new DeviceColorItem(DeviceColor8),
                new DeviceColorItem(DeviceColor9),
                new DeviceColorItem(DeviceColor10),
                new DeviceColorItem(DeviceColor11),
                new DeviceColorItem(DeviceColor12),
            };
        }

        public MvxColor Blue1 { get; private set; }
        public MvxColor Blue2 { get; private set; }
        public MvxColor Blue3 { get; private set; }
        public MvxColor Blue4 { get; private set; }
        public MvxColor Green { get; private set; }
        public MvxColor Green1 { get; private set; }
        public MvxColor Green2 { get; private set; }
        public MvxColor Green3 { get; private set; }
        public MvxColor Green4 { get; private set; }
        public MvxColor Green5 { get; private set; }
        public MvxColor Orange1 { get; private set; }
        public MvxColor Black { get; private set; }
        public MvxColor White { get; private set; }
        public MvxColor Grey1 { get; private set; }
        public MvxColor Grey2 { get; private set; }
        public MvxColor Grey3 { get; private set; }
        public MvxColor Grey4 { get; private set; }
        public MvxColor Grey5 { get; private set; }
        public MvxColor Grey6 { get; private set; }
        public MvxColor Grey7 { get; private set; }
        public MvxColor Grey8 { get; private set; }
        public MvxColor Yellow { get; private set; }
        public MvxColor Yellow2 { get; private set; }
        public MvxColor Red { get; private set; }
        public MvxColor Red2 { get; private set; }
        public MvxColor DemoModeColor { get; private set; }

        /// <summary>
        /// Holds exactly twelve entries after construction, one per DeviceColor field, and nothing
        /// in this class adds or removes items afterwards.
        /// </summary>
        public IList<DeviceColorItem> ColorSelectionList { get; private set; }

        /// <summary>
        /// These static fields are declared after the constructor, yet they are initialized before
        /// any instance is built, because static initializers run before the first instance
        /// constructor; the list therefore never wraps unset colours.
        /// </summary>
        static MvxColor DeviceColor1 = MvxColor.ParseHexString("#F0F0F0");
        static MvxColor DeviceColor2 = MvxColor.ParseHexString("#F6E1C1");
        static MvxColor DeviceColor3 = MvxColor.ParseHexString("#B4A078");
        static MvxColor DeviceColor4 = MvxColor.ParseHexString("#87765A");
        static MvxColor DeviceColor5 = MvxColor.ParseHexString("#91B2BC");
        static MvxColor DeviceColor6 = MvxColor.ParseHexString("#55828C");
        static MvxColor DeviceColor7 = MvxColor.ParseHexString("#7A916B");
        static MvxColor DeviceColor8 = MvxColor.ParseHexString("#5A6C50");
        static MvxColor DeviceColor9 = MvxColor.ParseHexString("#96B4D2");
        static MvxColor DeviceColor10 = MvxColor.ParseHexString("#356485");
        static MvxColor DeviceColor11 = MvxColor.ParseHexString("#23465A");
        static MvxColor DeviceColor12 = MvxColor.ParseHexString("#646468");
    }
}
