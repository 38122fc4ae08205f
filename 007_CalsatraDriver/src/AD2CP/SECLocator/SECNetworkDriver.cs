/*
 * Reads and writes an instrument's network settings by sending a targeted GetIPConfig or
 * SetIPConfig request through a short-lived Protocol. The first response that is OK or Error
 * decides the outcome. OK returns; Error becomes a SECNetworkDriverException carrying the
 * instrument's text. If no such reply arrives within the default one-second wait per interface, a
 * TimeoutException is raised.
 */
using System;
using Calsatra.Core;

namespace Calsatra.Driver.AD2CP.SECLocator
{
    public class SECNetworkDriver : ISECNetworkDriver
    {
        public NetworkConfiguration GetNetworkConfiguration(byte[] macAddress)
        {
            // macAddress needs at least six bytes, because Protocol derives the target identity
            // from bytes 2 to 5.
            using (var protocol = new Protocol())
            {
                var responses = protocol.Write(MessageCommand.GetIPConfig, macAddress);
                foreach (var result in responses)
                {
                    if (result.Result == Result.OK)
                    {
                        var networkConfiguration = new NetworkConfiguration();
                        networkConfiguration.Deserialize(result.data);
                        return networkConfiguration;
                    }
                    else if (result.Result == Result.Error)
                    {
                        throw new SECNetworkDriverException(result.ErrorMessage);
                    }
                }
                throw new TimeoutException("No response");
            }
        }
        public void SetNetworkConfiguration(byte[] macAddress, NetworkConfiguration ntConfig)
        {
            using (var protocol = new Protocol())
            {
                // The serialized configuration travels as the payload after the header.
                var responses = protocol.Write(MessageCommand.SetIPConfig, macAddress,
                    ntConfig.Serialize());
                foreach (var result in responses)
                {
                    if (result.Result == Result.OK)
                    {
                        return;
                    }
                    else if (result.Result == Result.Error)
                    {
                        throw new SECNetworkDriverException(result.ErrorMessage);
                    }
                }
                throw new TimeoutException("No response");
            }
        }
    }
    public class SECNetworkDriverException : Exception
    {
        public SECNetworkDriverException(string message) : base(message)
        {
        }
    }
}
