/*
 * Wraps a Java class reached through AndroidJavaClass and forwards to its static methods for
 * consuming a purchase and for deleting or checking a package file by name. Each method skips the
 * Java call when the handle is null or its string argument is null or empty. In that case
 * PackageFileExists returns false.
 */
namespace TelraTia.UnityIAP.Services.Android.GooglePlay
{
    internal class GooglePlayInterop
    {
        /// <summary>
        /// Created once in the constructor and shared by all three methods.
        /// </summary>
        private UnityEngine.AndroidJavaClass m_Extensions;

        public GooglePlayInterop()
        {
            // The Java class is looked up by this fully qualified name when the instance is built.
            this.m_Extensions = new UnityEngine.AndroidJavaClass(ClassNames.UNITY_PURCHASING_GOOGLE_PLAY_EXTENSIONS);
        }

        public void ConsumePurchase(string productID)
        {
            if (m_Extensions != null
                && !string.IsNullOrEmpty(productID))
            {
                // Void static call, so nothing from the Java side comes back.
                m_Extensions.CallStatic(MethodNames.CONSUME_PURCHASE, productID);
            }
        }

        public void DeletePackageFile(string fileName)
        {
            if (m_Extensions != null
                && !string.IsNullOrEmpty(fileName))
            {
                m_Extensions.CallStatic(
                    MethodNames.DELETE_PACKAGE_FILE,
                    fileName);
            }
        }

        public bool PackageFileExists(string fileName)
        {
            bool result = false;

            if (m_Extensions != null
                && !string.IsNullOrEmpty(fileName))
            {
                // The generic CallStatic<bool> returns the Java method's boolean result.
                result = m_Extensions.CallStatic<bool>(
                    MethodNames.PACKAGE_FILE_EXISTS,
                    fileName);
            }

            return result;
        }

        private static class ClassNames
        {
            public const string UNITY_PURCHASING_GOOGLE_PLAY_EXTENSIONS =
                "com.UnityIAP.UnityPurchasingGooglePlayExtensions";
        }

        /// <summary>
        /// These strings must match the Java static method names exactly, because calls are
        /// resolved by name at runtime.
        /// </summary>
        private static class MethodNames
        {
            public const string CONSUME_PURCHASE = "ConsumePurchase";
            public const string DELETE_PACKAGE_FILE = "DeletePackageFile";
            public const string PACKAGE_FILE_EXISTS = "PackageFileExists";
        }
    }
}
