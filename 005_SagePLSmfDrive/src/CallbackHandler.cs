/*
 * Implements ICallbackHandler with inert configuration hooks: LoadConfig returns null, SaveConfig
 * discards its input, and asking for the contractor list throws NotSupportedException.
 */
using Sage.PL.Puchatek.AppClient;
using System;
using System.Collections.Generic;

namespace Sage.PL.SmfDrive
{
    class CallbackHandler: ICallbackHandler
    {
        public IDictionary<string, string> LoadConfig()
        {
            // Callers get null, not an empty dictionary.
            return null;
        }
        public void SaveConfig(IDictionary<string, string> config)
        {
        }
        public List<ContractorRequest> GetAllContractors()
        {
            //Dla wersji SMF w konfiguratorze lista kontrahentów nie jest używana
            throw new NotSupportedException();
        }
    }
}
