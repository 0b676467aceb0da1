/*
 * Loads images and fonts embedded as assembly resources. Named static properties in Images and
 * Fonts each hold one asset wrapper, built when their class is first used. The wrappers read no
 * data until asked, and then fetch it through Embedded.Load, which matches a requested name by
 * suffix against the assembly's manifest resource list. ImageAssets hands out a cached
 * Xamarin.Forms ImageSource that reopens its stream per load. FontAssets returns a per-platform
 * font family name, or builds and caches a SkiaSharp typeface from the font bytes.
 */
using SkiaSharp;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace ZaldaNex.com.style
{
    public static class MediaApp
    {

        /// <summary>
        /// Each property is created when Images is first used, but no resource is read until Get or
        /// GetStream is called, so a name that matches nothing shows up only then, as a null
        /// stream.
        /// </summary>
        public static class Images
        {

            /// <summary>
            /// Names are paths under the media resource folder with dots as separators;
            /// Embedded.Load prefixes .media. and matches the end of the full resource name
            /// ignoring case, so images.splash.png matches a resource ending in
            /// .media.images.splash.png.
            /// </summary>
            public static ImageAssets Image_splash { get; private set; } = ImageAssets.Create("images.splash.png");
            public static ImageAssets Icon_Menu { get; private set; } = ImageAssets.Create("icons.icon_menu.png");
            public static ImageAssets Icon_Menu_Pair { get; private set; } = ImageAssets.Create("icons.icon_menu_pair.png");
            public static ImageAssets Icon_Menu_Panel { get; private set; } = ImageAssets.Create("icons.icon_menu_panel.png");
            public static ImageAssets Icon_Menu_Profile { get; private set; } = ImageAssets.Create("icons.icon_menu_perfil.png");
            public static ImageAssets Icon_Menu_Shop { get; private set; } = ImageAssets.Create("icons.icon_menu_shop.png");
            public static ImageAssets Icon_Menu_SetupRefill { get; private set; } = ImageAssets.Create("icons.icon_menu_setuprefill.png");
            public static ImageAssets Icon_Menu_Contact { get; private set; } = ImageAssets.Create("icons.icon_menu_contact.png");
            public static ImageAssets Icon_Footer_Menu_AdvanceSetup { get; private set; } = ImageAssets.Create("icons.icon_advance_setup.png");
            public static ImageAssets Icon_Footer_Menu_Shop { get; private set; } = ImageAssets.Create("icons.icon_shop.png");
            public static ImageAssets Icon_Footer_Menu_ChangeRefill { get; private set; } = ImageAssets.Create("icons.icon_change.png");
            public static ImageAssets Icon_Footer_Menu_ControlPanel { get; private set; } = ImageAssets.Create("icon_panel_control.png");
            public static ImageAssets Icon_1 { get; private set; } = ImageAssets.Create("icons.icon_1.png");
            public static ImageAssets Icon_2 { get; private set; } = ImageAssets.Create("icons.icon_2.png");
            public static ImageAssets Icon_3 { get; private set; } = ImageAssets.Create("icons.icon_3.png");
            public static ImageAssets Icon_Add { get; private set; } = ImageAssets.Create("icons.icon_add.png");
            public static ImageAssets Icon_Add_Press { get; private set; } = ImageAssets.Create("icons.icon_add_press.png");
            public static ImageAssets Icon_Air_Flow_Sensor { get; private set; } = ImageAssets.Create("icons.icon_air_flow_sensor.png");
            public static ImageAssets Icon_Delete { get; private set; } = ImageAssets.Create("icons.icon_delete.png");
            public static ImageAssets Icon_Load_Refill { get; private set; } = ImageAssets.Create("icons.icon_load_refill.png");
            public static ImageAssets Icon_Low_Bat { get; private set; } = ImageAssets.Create("icons.icon_low_bat.png");
            public static ImageAssets Icon_My_Profile { get; private set; } = ImageAssets.Create("icons.icon_my_profile.png");
            public static ImageAssets Icon_Rs_Facebook { get; private set; } = ImageAssets.Create("icons.icon_rs_fb.png");
            public static ImageAssets Icon_Rs_Tweeter { get; private set; } = ImageAssets.Create("icons.icon_rs_tw.png");
            public static ImageAssets Icon_Rs_Google { get; private set; } = ImageAssets.Create("icons.icon_rs_g.png");
            public static ImageAssets Icon_Warning { get; private set; } = ImageAssets.Create("icons.icon_warning.png");
            public static ImageAssets Icon_Airflow { get; private set; } = ImageAssets.Create("icons.icon_airflow.png");
            public static ImageAssets Icon_Wait { get; private set; } = ImageAssets.Create("icons.icon_wait.png");
            public static ImageAssets Icon_Puff { get; private set; } = ImageAssets.Create("icons.icon_puff.png");
            public static ImageAssets Icon_Puff_White { get; private set; } = ImageAssets.Create("icons.icon_puff_white.png");
            public static ImageAssets Icon_Prev { get; private set; } = ImageAssets.Create("icons.icon_prev.png");
            public static ImageAssets Icon_Prev_D { get; private set; } = ImageAssets.Create("icons.icon_prev_d.png");
            public static ImageAssets Icon_Next { get; private set; } = ImageAssets.Create("icons.icon_next.png");
            public static ImageAssets Icon_Next_D { get; private set; } = ImageAssets.Create("icons.icon_next_d.png");
            /// <summary>
            /// Shares its resource name with Icon_Footer_Menu_ChangeRefill, but each wrapper caches
            /// its own ImageSource.
            /// </summary>
            public static ImageAssets Icon_Change { get; private set; } = ImageAssets.Create("icons.icon_change.png");
            public static ImageAssets Icon_Setup { get; private set; } = ImageAssets.Create("icons.icon_setup.png");
            public static ImageAssets Icon_Edit { get; private set; } = ImageAssets.Create("icons.icon_edit.png");
            public static ImageAssets Icon_Puff_Connected { get; private set; } = ImageAssets.Create("icons.icon_puff_connected.png");
            public static ImageAssets Icon_Puff_Disconnected { get; private set; } = ImageAssets.Create("icons.icon_puff_disconnected.png");
            public static ImageAssets Icon_Puff_Bluetooth { get; private set; } = ImageAssets.Create("icons.icon_puff_bluetooth.png");
            public static ImageAssets Icon_Battery { get; private set; } = ImageAssets.Create("icons.icon_battery.png");
            public static ImageAssets Icon_Battery_Connected { get; private set; } = ImageAssets.Create("icons.icon_battery_connected.png");
            public static ImageAssets Icon_Fragrance { get; private set; } = ImageAssets.Create("icons.icon_fragrance.png");
            public static ImageAssets Header_ZaldaNex { get; private set; } = ImageAssets.Create("icons.header_zaldanex.png");
        }
        /// <summary>
        /// Each font gives its resource path first, then the Android family name in file#family
        /// form, then the iOS name; FontName picks between the last two.
        /// </summary>
        public static class Fonts
        {
            public static FontAssets HelveticaNeue { get; private set; } = new FontAssets("fonts.HelveticaNeue.otf", "HelveticaNeue.otf#HelveticaNeue", "HelveticaNeue");
            public static FontAssets HelveticaNeueBold { get; private set; } = new FontAssets("fonts.HelveticaNeue-Bold.otf", "HelveticaNeue-Bold.otf#HelveticaNeue-Bold", "HelveticaNeue-Bold");
            public static FontAssets HelveticaNeueLight { get; private set; } = new FontAssets("fonts.HelveticaNeue-Light.otf", "HelveticaNeue-Light.otf#HelveticaNeue-Light", "HelveticaNeue-Light");
            public static string ContentFontPath = string.Empty;
        }

        /// <summary>
        /// Wraps one embedded image name and builds its ImageSource lazily.
        /// </summary>
        public class ImageAssets
        {
            private string ImageName;

            private ImageSource ImageSource;
            private Stream ImageStream;


            /// <summary>
            /// Factory equivalent to the constructor, used by the Images initializers.
            /// </summary>
            public static ImageAssets Create(string image)
            {
                return new ImageAssets(image);
            }
            public ImageAssets(string ImageName)
            {
                this.ImageName = ImageName;
            }

            public ImageSource Get()
            {
                if (this.ImageSource == null)
                {
                    // The lambda calls GetStream each time the source loads, so every load opens a
                    // fresh resource stream rather than reusing one that was already read; the
                    // ImageSource itself is kept so all callers share one instance.
                    this.ImageSource = ImageSource.FromStream(() => { return GetStream(); });
                }
                return this.ImageSource;
            }
            public Stream GetStream()
            {
                // Returns a new stream that the caller must dispose, or null if no resource name
                // matches.
                return Embedded.Load(ImageName);
            }
        }

        /// <summary>
        /// Holds one font's resource path and platform names, and lazily caches its raw bytes and
        /// SkiaSharp typeface.
        /// </summary>
        public class FontAssets
        {
            private string FontNameAndroid { get; set; }
            private string FontNameiOS { get; set; }
            private string FontNameResuource { get; set; }
            private SKTypeface skTypeface { get; set; }
            private byte[] Data { get; set; }


            public FontAssets(string FontNameResuource,string FontNameAndroid, string FontNameiOS)
            {
                this.FontNameResuource = FontNameResuource;
                this.FontNameiOS = FontNameiOS;
                this.FontNameAndroid = FontNameAndroid;
            }

            /// <summary>
            /// Returns the Android or iOS family name for the current platform and an empty string
            /// on any other; for example HelveticaNeueBold on Android gives
            /// HelveticaNeue-Bold.otf#HelveticaNeue-Bold.
            /// </summary>
            public string FontName()
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        return this.FontNameAndroid;
                    case Device.iOS:
                        return this.FontNameiOS;
                    default:
                        return "";
                }
            }
            /// <summary>
            /// Opens the embedded font file, or returns null if the resource name matches nothing.
            /// </summary>
            private Stream FontStream()
            {
                return MediaApp.Embedded.Load(FontNameResuource);
            }

            /// <summary>
            /// Reads the whole font once and keeps the bytes, so later calls and typeface creation
            /// skip the resource stream; if the resource is missing, the stream is null and reading
            /// it throws.
            /// </summary>
            private byte[] FontData()
            {
                if (this.Data == null)
                {
                    using (Stream s = this.FontStream())
                    {
                        this.Data = this.ReadFully(s);
                    }
                }
                return this.Data;
            }


            /// <summary>
            /// Copies the stream into a byte array in 16 KB chunks until Read returns 0, so it
            /// works when the length is unknown; if each read fills the buffer, a 40,000-byte font
            /// takes reads of 16,384, 16,384 and 7,232 bytes, then a final read of 0.
            /// </summary>
            public byte[] ReadFully(Stream input)
            {
                byte[] buffer = new byte[16 * 1024];
                using (MemoryStream ms = new MemoryStream())
                {
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        ms.Write(buffer, 0, read);
                    }
                    // ToArray copies only the bytes written, not the MemoryStream's spare
                    // capacity.
                    return ms.ToArray();
                }
            }


            /// <summary>
            /// Builds the typeface from the cached bytes on the first call and returns the same
            /// instance afterwards; index 0 selects the first face in the font file.
            /// </summary>
            public SKTypeface FontTypeFace()
            {
                if (this.skTypeface == null)
                {
                    // CreateCopy copies the managed byte array into SkiaSharp-owned memory,
                    // separate from the cached Data array.
                    using (SKData sKData = SKData.CreateCopy(FontData()))
                    {
                        this.skTypeface = SKTypeface.FromData(sKData, 0);
                    }
                }
                return this.skTypeface;
            }
        }

        /// <summary>
        /// Resolves embedded resource names by suffix within the assembly that contains this class.
        /// </summary>
        public static class Embedded
        {
            private static readonly Assembly assembly;
            private static readonly string[] resources;

            /// <summary>
            /// The static constructor reads the resource name list once, before the first Load.
            /// </summary>
            static Embedded()
            {
                assembly = typeof(Embedded).GetTypeInfo().Assembly;
                resources = assembly.GetManifestResourceNames();
            }
            /// <summary>
            /// Prefixes the requested name with .media. and returns a stream for the first manifest
            /// resource whose name ends with it, compared in lower case, or null when none matches;
            /// for example fonts.HelveticaNeue.otf matches a resource ending in
            /// .media.fonts.helveticaneue.otf.
            /// </summary>
            public static Stream Load(string name)
            {
                // The leading dot stops a match inside a longer segment, so .media.x.png does not
                // match a resource ending in .multimedia.x.png.
                name = ".media." + name;
                // FirstOrDefault means that when two resources share the suffix, the one listed
                // first wins.
                name = resources.FirstOrDefault(n => n.ToLower().EndsWith(name.ToLower()));
                Stream stream = null;
                if (name != null)
                    stream = assembly.GetManifestResourceStream(name);
                return stream;
            }
        }
    }
}
