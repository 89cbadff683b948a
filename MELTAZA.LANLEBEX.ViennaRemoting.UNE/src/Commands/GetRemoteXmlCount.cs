/*
 * Requests XML data with fixed parameter bytes, passes the rest of the reply to
 * XmlParser.ParseRemoteFileCount and parses the returned text as an integer count; -1 marks an
 * error reply.
 */
using System;
using System.IO;
using System.Threading;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Constants;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Data;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Parser;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    internal class GetRemoteXmlCount : ErrorAwareDeviceCommand<int>
    {
        public GetRemoteXmlCount(TimeSpan? timeout, CancellationToken cancellationToken) : base(timeout, cancellationToken)
        {
            Command = CommandCodes.READ_XML12;
            Parameter = new byte[] { 0x01, 0x00, 0x00 };
        }

        protected override int OnSuccess(MemoryStream data)
        {
            var xmlBytes = new byte[data.Length - data.Position];
            data.Read(xmlBytes, 0, (int)(data.Length - data.Position));
            var str = XmlParser.ParseRemoteFileCount(xmlBytes);

            // int.Parse throws when the text is null or not a plain integer, and the exception
            // leaves this method uncaught.
            return int.Parse(str);
        }

        protected override int OnError(MemoryStream data)
        {
            return -1;
        }
    }
}
