// Stand-in for the maker's SLTitleSecurity library: the root PUBLIC key that developer
// certificates are checked against. Its private part was never kept anywhere, so no certificate
// made by anyone passes SLTitleCert.FromXml: the licence check stays in force.
namespace SLTitleSecurity.Properties
{
    public class Resources
    {
        public static string PrivaDorRootPubKey
        {
            get { return "<RSAKeyValue><Modulus>iL/hapPqWId2hdaIZymihfn6+CoQHVNscmV3DeJF7vVjGMog7k5FAeJNBRPaffUD7eDHpDUHCwVcpbbPpEfNPqC8QhqMzq8kPVjipIehfnezWxHQ7q8uPoYpOdwggVfbtjz3a4fny9MhHqhzi2smmhHfn0TK4AzBvojbxAAgEnTqKo+JtNJIsiRdjmJVICqpwVsgzTrSy8i6NOCJv+Fg8L+buLN+3doVKpMs0lq+GDs/CXb+3wexMpXEsN8emm7oiPRQc/GNIQDt3vkD+nsuvZnQpIgF7/JQC2D0+dnY3akVyLsbwS7n7QeYjErJpEPnWRuiLL+dsbSdMP3+HOoleQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>"; }
        }
    }
}
