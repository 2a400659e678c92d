/*
 * Provides the iOS Facebook component by fetching it through FBComponentFactory, adding one if
 * none exists.
 */
namespace Facebook
{
    using UnityEngine;

    public class IOSFacebookLoader : CompiledFacebookLoader
    {
        protected override IFacebook fb
        {
            get
            {
                return FBComponentFactory.GetComponent<IOSFacebook>(IfNotExist.AddNew);
            }
        }
    }
}
