/*
 * Builds WCF client bindings and endpoint addresses from a service URI. GetChannelBinding chooses
 * by scheme: http gets an unsecured-transport binding and https a transport-secured one. The
 * one-argument overload returns basic bindings and the two-argument overload returns WS bindings.
 * All four bindings share the same 100-second open and send timeouts, 196608-byte message cap and
 * name.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;

namespace RALDAVIK.Common.Shop_Data_Transfer
{
    public static class WSHelper
    {
        public static BasicHttpsBinding getHttpsBinding()
        {
            // TimeSpan's five-argument form is days, hours, minutes, seconds and milliseconds, so
            // 100000 ms is 100 seconds; 196608 bytes is three times WCF's 65536 default. The name
            // comes from the assembly that holds WSHelper, not from the caller's, so an assembly
            // named X yields XServiceBinding.
            return new BasicHttpsBinding
            {
                SendTimeout = new TimeSpan(0, 0, 0, 0, 100000),
                OpenTimeout = new TimeSpan(0, 0, 0, 0, 100000),
                MaxReceivedMessageSize = 196608,
                Name = Assembly.GetExecutingAssembly().GetName().Name + @"ServiceBinding"
            };
        }

        /// <summary>
        /// WS binding over https (transport security) with the same timeouts, size limit and name
        /// as the basic bindings.
        /// </summary>
        public static WSHttpBinding getHttpsBinding(string configurationname)
        {
            return new WSHttpBinding(SecurityMode.Transport)
            {
                SendTimeout = new TimeSpan(0, 0, 0, 0, 100000),
                OpenTimeout = new TimeSpan(0, 0, 0, 0, 100000),
                MaxReceivedMessageSize = 196608,
                Name = Assembly.GetExecutingAssembly().GetName().Name + @"ServiceBinding"
            };
        }

        public static BasicHttpBinding getHttpBinding()
        {
            return new BasicHttpBinding
            {
                SendTimeout = new TimeSpan(0, 0, 0, 0, 100000),
                OpenTimeout = new TimeSpan(0, 0, 0, 0, 100000),
                MaxReceivedMessageSize = 196608,
                Name = Assembly.GetExecutingAssembly().GetName().Name + @"ServiceBinding"
            };
        }

        public static WSHttpBinding getHttpBinding(string configurationname)
        {
            // WSHttpBinding's default constructor uses message security, unlike BasicHttpBinding,
            // which has none by default.
            return new WSHttpBinding
            {
                SendTimeout = new TimeSpan(0, 0, 0, 0, 100000),
                OpenTimeout = new TimeSpan(0, 0, 0, 0, 100000),
                MaxReceivedMessageSize = 196608,
                Name = Assembly.GetExecutingAssembly().GetName().Name + @"ServiceBinding"
            };
        }

        public static EndpointAddress getEndpointAddress(Uri endpointUri)
        {
            // The DNS identity expects the service to prove it is DnsSafeHost, so its certificate
            // must be issued for the same host as the URI.
            return new EndpointAddress(endpointUri, EndpointIdentity.CreateDnsIdentity(endpointUri.DnsSafeHost));
        }

        public static void setSslCertificateAuthentication<T>(ClientBase<T> clientBase) where T : class
        {
            // PeerOrChainTrust accepts a server certificate found in the TrustedPeople store or
            // chaining to a trusted root; this must be set before the client opens, since WCF
            // credentials become read-only after that.
            clientBase.ClientCredentials.ServiceCertificate.SslCertificateAuthentication =
                new X509ServiceCertificateAuthentication()
                {
                    CertificateValidationMode = X509CertificateValidationMode.PeerOrChainTrust
                };
        }

        public static Binding GetChannelBinding(Uri uri)
        {
            if (uri.Scheme == Uri.UriSchemeHttp)
            {
                return getHttpBinding();
            }
            else if (uri.Scheme == Uri.UriSchemeHttps)
            {
                return getHttpsBinding();
            }
            else
            {
                // Other schemes, such as net.tcp, yield null, which callers must check.
                return null;
            }
        }

        public static Binding GetChannelBinding(Uri uri, string configurationname)
        {
            if (uri.Scheme == Uri.UriSchemeHttp)
            {
                return getHttpBinding(configurationname);
            }
            else if (uri.Scheme == Uri.UriSchemeHttps)
            {
                return getHttpsBinding(configurationname);
            }
            else
            {
                // As in the one-argument overload, any scheme other than http or https yields
                // null.
                return null;
            }
        }
    }
}
