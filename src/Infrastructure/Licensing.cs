/*
 * Holds licence building blocks: a LicenseState enum, two embedded RSA public keys in .NET XML
 * form, and a helper that checks an RSA SHA-256 PKCS#1 signature against one of them.
 */
using System;
using System.Security.Cryptography;

namespace FXAutoCutPro.Infrastructure
{
    public enum LicenseState { SignedOut, Valid, Expired, NeedsCheck }

    /// <summary>
    /// Both keys carry only a modulus and an exponent, so they can check signatures but cannot
    /// create them.
    /// </summary>
    internal static class PublicKeys
    {
        public const string Release = "<RSAKeyValue><Modulus>vnUEJDYLTygTwabinGVo8xyXlGvXnfrmcs/5qZiOt5jsCSNGheDimop3nWHERa8KMJ8qHQXztRbVnDosyhi1d+DNYx1E9Bj68EEs5S2Jfgi92UeCGnmKnldPzCpFcRVOG+1o95Fk4lkMG1QNFy2sSz5T7HZ3uKjZPyTkle3WNHBN43T/XExknpwLCSVYY0H+y9O3nC3pLGFA8Y00w10zfV6La1WjkW/0GVK/hGU3bd6gKkC+PbLCIeA60oiHG6rHAR35iL4LhSiYoplzXoQNBhe5nK6kASqQZnb6RUmaWvw2pXosuOCK88D+M2KO+KP1K6GzEMg5OhLrOAlHQoOAhrTnVDUNu1LTKAXUi3TO9Xcp56gzLpsf+zG/7v8crTuaQv1RcVvOoFzkTyKo1EhkiEDW0iNG3wEKwOYq6a6y1A7EUIofKbMSXq92bSm55H3Uzq4mVTNDwvhLEWlEGbUh7UzcbUfespwKxcvTYeGIu4yYWKlNCkyEMdQhuTDV9ATP</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        public const string Licence = "<RSAKeyValue><Modulus>wHvmmH7rgmlwM7WEhA58BkLPj/IyQ+tHQrfefPApHcdf+U243jJ0SkPb140foK8ibRD4GhCXEfWO7VvoaxMt9aHeiSOFLriJzhS/mgGu3vLt7rnqZ/jyAhAxair7DWttGcGjs+9xVr/2x9+yHI2yD3TV8QxpAOa9bgx5dBH9QXoZgw/wkTEeWJF7oHinhyUUv+q6O+9QvuloE7T1EHU3MZtVqIidVoSBUhM0wN0NxMYsKNHFfRgIFBO3k66Hvp367xbI/eLyt0xKnkjtPPmUk/YjsxXQ220u1PKeoVp0b9iLgB8zMp/k/Qt5p4K279QxugSXkL0VVieAQkoYMlAFJkT/2EkBWaU5mO9JpK8HewL10B4MCCYQ+imyTFC3apNxvRf9vKNsTrn+avFHpbVpdBN4g6uL6286jLu0p8xXxGO4gN6MqXvq1pk4ztFFcOCVLGdtIEsY7m2+wPXgqeyKhP8vV8tgIru0GgT8Hl5v9BXckjxUOZtp6TZheLmC78rh</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// True when signature (base64) is key's RSA SHA-256 PKCS#1 signature of data; a
        /// malformed signature is false.
        /// </summary>
        public static bool Verifies(string key, byte[] data, string signature)
        {
            // Bad key text, bad base64 and crypto failures all end as false, so callers get a
            // plain yes or no with no exception.
            try
            {
                // The using declaration disposes the RSA object on every exit path, including the
                // catch paths.
                using var rsa = RSA.Create();
                rsa.FromXmlString(key);
                // data is hashed here with SHA-256, so callers pass the raw signed bytes rather
                // than a hash.
                return rsa.VerifyData(data, Convert.FromBase64String(signature ?? ""), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
            catch (FormatException) { return false; }
            catch (CryptographicException) { return false; }
        }
    }
}
