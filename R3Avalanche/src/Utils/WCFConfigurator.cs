using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using WcfClientProxyGenerator;
using R3.Avalanche.Types;
using System.ServiceModel.Security;
using System.Security.Cryptography.X509Certificates;
using System.IdentityModel.Selectors;

namespace R3.Avalanche.Utils
{
    /// <summary>
    /// Class used for configuring wcf client retry behaviour
    /// </summary>
    public static class WcfConfigurator
    {
        /// <summary>
        /// Method used to apply common WCF proxy settings
        /// Each WCF proxy should use it to make sure they are configured properly
        /// </summary>
        /// <param name="c"></param>
        /// <param name="binding"></param>
        /// <param name="connectionLogic"></param>
        public static void ApplyChannelFactorySettings(IRetryingProxyConfigurator c, Binding binding, IWcfConnectionLogic connectionLogic)
        {
            applyCommonSettings(c, binding, connectionLogic);
            applyTcpBindingSettings(c, binding);
            applyNetPipedBindingSettings(c, binding);
            applyCommonChannelFactorySettings(c, binding);
        }

        private static void applyCommonChannelFactorySettings(IRetryingProxyConfigurator c, Binding binding)
        {
            //if user haven't specified his own certificate, we use our default certificate
            if (c.ChannelFactory.Credentials != null && c.ChannelFactory.Credentials.ClientCertificate.Certificate == null)
            {
                X509Certificate2 cert = SSLUtils.BuiltInCertificate;
                c.ChannelFactory.Credentials.ClientCertificate.Certificate = cert;
                c.ChannelFactory.Credentials.ServiceCertificate.DefaultCertificate = cert;
                c.ChannelFactory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.Custom;
                c.ChannelFactory.Credentials.ServiceCertificate.Authentication.CustomCertificateValidator = new BuiltInOrChainTrustValidator(cert);
                c.ChannelFactory.Credentials.ServiceCertificate.Authentication.TrustedStoreLocation = StoreLocation.LocalMachine;
            }



        }

        private static void applyCommonSettings(IRetryingProxyConfigurator c, Binding binding, IWcfConnectionLogic connectionLogic)
        {
            //retry on some connection exceptions
            c.RetryOnException<CommunicationObjectFaultedException>();
            c.RetryOnException<CommunicationObjectAbortedException>();
            c.RetryOnException<CommunicationException>();
            c.RetryOnException<TimeoutException>();

            //if we got retry failure exceptions, report them as network issues
            c.RetryFailureExceptionFactory((int i, Exception exception, InvokeInfo info) => new ServiceCallFailedException("Call to " + info.MethodName + " failed. The network may be down.", exception) { Reason = ServiceCallFailureReason.NetworkFailure });

            //if we got non retry failures, look for known exceptions
            c.NonRetryFailureExceptionFactory((Exception exception, InvokeInfo info) =>
            {
                if (exception is EndpointNotFoundException || exception is ObjectDisposedException)
                {
                    //do not retry if endpoint was not found, it's definite failure
                    return new ServiceCallFailedException("Call to " + info.MethodName + " failed. The network may be down.", exception) { Reason = ServiceCallFailureReason.ServiceNotFound };
                }
                else if (exception is CommunicationObjectFaultedException || exception is CommunicationObjectAbortedException || exception is CommunicationException || exception is TimeoutException)
                {
                    return new ServiceCallFailedException("Call to " + info.MethodName + " failed. The network may be down.", exception) { Reason = ServiceCallFailureReason.NetworkFailure };
                }
                return exception;
            }
            );




            c.SetDefaultRetryCount(5);
            Dictionary<string, int> disableRetries = connectionLogic.RetryDisabledMethodNames;



            if (disableRetries != null)
            {
                foreach (var item in disableRetries)
                {
                    c.SetMaximumRetriesForMethod(item.Key, item.Value);
                }
            }
            c.RetryFailureExceptionFactory((retryAttempts, lastException, invocationInfo) => new ServiceCallFailedException(string.Format("The service call to {0} failed after {1} attempts. See inner exception for underlying cause.",
                invocationInfo.MethodName, retryAttempts), lastException) { Reason = ServiceCallFailureReason.NetworkFailure });


            c.OnBeforeInvoke += (sender, args) =>
            {
                log(string.Format("{0}.{1} called with parameters: {2}", args.ServiceType.Name, args.InvokeInfo.MethodName,
                    String.Join(", ", args.InvokeInfo.Parameters)));
            };

            c.OnException += (sender, args) =>
            {
                var method = args.InvokeInfo != null ? args.InvokeInfo.MethodName : "<null>";
                log(string.Format("Exception during service call to {0}.{1}: {2}", args.ServiceType.Name,
                    method, args.Exception));
            };

            var dataContractResolver = new RootDataContractResolver();

            var endpoint = c.ChannelFactory.Endpoint;
            if (endpoint.Behaviors.Find<CallerExceptionHandlingBehavior>() == null)
            {
                endpoint.Behaviors.Add(new CallerExceptionHandlingBehavior());
            }
            WCFUtils.SetResolverForContract(endpoint.Contract, dataContractResolver);

        }

        private static void applyTcpBindingSettings(IProxyConfigurator configurator, Binding binding)
        {
            NetTcpBinding tcpBinding = binding as NetTcpBinding;
            CustomBinding customBinding = binding as CustomBinding;
            if (tcpBinding == null && customBinding == null)
            {
                return;
            }
            NetworkConstants.InitializeBinding(binding);

            //replace data contract serializer by binary serializer, because otherwise we couldn't send regular messages 
            replaceDataContractSerializerWithBinarySerializer(configurator.ChannelFactory.Endpoint);
        }

        private static void applyNetPipedBindingSettings(IProxyConfigurator configurator, Binding binding)
        {

            if (binding as NetNamedPipeBinding == null)
            {
                return;
            }

            //replace data contract serializer by binary serializer, because otherwise we couldn't send regular messages   
            //HACK: This was previously an accident, and later turned out as a caveat that we haven't resolved yet. If we want to keep it, we should implement it better somehow.
            replaceDataContractSerializerWithBinarySerializer(configurator.ChannelFactory.Endpoint);
        }

        private static void replaceDataContractSerializerWithBinarySerializer(ServiceEndpoint serviceEndpoint)
        {
            //replace data contract serializer by binary serializer, because otherwise we couldn't send regular messages 
            foreach (var op in serviceEndpoint.Contract.Operations)
            {
                if (op.Behaviors.Find<DataContractSerializerOperationBehavior>() != null)
                {
                    op.Behaviors.RemoveAll<DataContractSerializerOperationBehavior>();
                }

                if (op.Behaviors.Find<BinarySerializerOperationBehaviour>() == null)
                {
                    op.Behaviors.Add(new BinarySerializerOperationBehaviour());
                }
            }
        }

        /// <summary>
        /// Trusts any certificate in any case
        /// NOTE: This code is from http://stackoverflow.com/questions/17034206/configuring-mutual-certificate-authentication-in-a-wcf-service
        /// </summary>
        /// <param name="bindingElementCollection"></param>
        public static void ApplyTrustAllIdentifier(BindingElementCollection bindingElementCollection)
        {

            SecurityBindingElement securityBindingElement = bindingElementCollection.Find<SecurityBindingElement>();

            SslStreamSecurityBindingElement sslStreamBindingElement =
        bindingElementCollection.Find<SslStreamSecurityBindingElement>();

            if (securityBindingElement != null)
            {
                securityBindingElement.LocalClientSettings.IdentityVerifier = new TrustAllIdentityVerifier();

            }
            else if (sslStreamBindingElement != null)
            {
                sslStreamBindingElement.IdentityVerifier = new TrustAllIdentityVerifier();

            }
        }

        private class BuiltInOrChainTrustValidator : X509CertificateValidator
        {
            private readonly X509Certificate2 trusted;

            public BuiltInOrChainTrustValidator(X509Certificate2 trusted)
            {
                this.trusted = trusted;
            }

            public override void Validate(X509Certificate2 certificate)
            {
                if (certificate != null && trusted != null && string.Equals(certificate.Thumbprint, trusted.Thumbprint, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                X509CertificateValidator.ChainTrust.Validate(certificate);
            }
        }

        private static void log(string message)
        {
            WcfLog.LogInfo(string.Format("[WcfRetryingProxy] {0}", message));
        }
    }

    /// <summary>
    /// Trusts any certificate
    /// </summary>
    public class TrustAllIdentityVerifier : IdentityVerifier
    {
        #region IdentityVerifier Members

        /// <summary>
        /// Checks access for any authContext
        /// </summary>
        /// <param name="identity"></param>
        /// <param name="authContext"></param>
        /// <returns></returns>
        public override bool CheckAccess(EndpointIdentity identity, System.IdentityModel.Policy.AuthorizationContext authContext)
        {
            return true;
        }

        /// <summary>
        /// Try to get identity
        /// </summary>
        /// <param name="reference"></param>
        /// <param name="identity"></param>
        /// <returns></returns>
        public override bool TryGetIdentity(EndpointAddress reference, out EndpointIdentity identity)
        {
            return IdentityVerifier.CreateDefault().TryGetIdentity(reference, out identity);
        }

        #endregion
    }



}
