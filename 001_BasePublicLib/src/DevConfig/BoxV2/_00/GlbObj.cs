/*
 * The connected box's identity as the V2.00 config classes read it (Configdoc reads DeviceID and
 * VersionInfo through Init). Each UI part keeps its own GlbObj; BasePublicLib holds no device link
 * of its own, so the program sets these values once it knows the box.
 */
namespace BasePublicLib.DevConfig.BoxV2._00
{
    public class GlbObj
    {
        private static GlbObj _init;
        public static GlbObj Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new GlbObj();
                }
                return _init;
            }
            set { _init = value; }
        }

        /// <summary>
        /// 当前设备ID
        /// </summary>
        public string DeviceID { get; set; }

        /// <summary>
        /// 当前设备版本序号
        /// </summary>
        public int VersionInfo { get; set; }
    }
}
