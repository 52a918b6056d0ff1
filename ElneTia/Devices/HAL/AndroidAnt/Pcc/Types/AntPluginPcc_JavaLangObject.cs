/*
 * Holds an arbitrary object and forwards ToString to it. When the object is null, it falls back to
 * the default type name.
 */
namespace ElneTia.Devices.HAL.AndroidAnt.Pcc.Types
{
    public class AntPluginPcc_JavaLangObject
    {
        public AntPluginPcc_JavaLangObject(object obj)
        {
            JavaObject = obj;
        }

        public object JavaObject { get; private set; }

        public override string ToString()
        {
            return JavaObject != null ? JavaObject.ToString() : base.ToString();
        }
    }
}
