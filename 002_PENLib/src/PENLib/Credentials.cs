/*
 * Holds a login, a password and a use flag for XML serialization. The plain password is left out
 * and travels instead as CryptedPassword, which is encoded on read and decoded on write; a value
 * that fails to decode becomes an empty password.
 */
using System.Xml.Serialization;
using System.Web;
using EllaVanLib;

namespace PENLib{
public class Credentials {
    string strLogin = string.Empty;
    string strPassword = string.Empty;
    bool bUseCreds = false;

    public Credentials() {}

    public string Login { get { return strLogin; } set { strLogin = value; } }
    
    [XmlIgnore]public string Password { get { return strPassword; } set { strPassword = value; } }
    
    
    public bool UseCreds { get { return bUseCreds; } set { bUseCreds = value; } }

    public string CryptedPassword { get { return AD_Utils.EncodeString(strPassword); } 
        set {
            try {
                strPassword = AD_Utils.DecodeString(value);
            } 
            catch { 
                strPassword = string.Empty; 
            } 
        }
    }
}
}
