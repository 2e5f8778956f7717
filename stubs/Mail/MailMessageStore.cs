// Stand-in for the studio's feedback mail server (see MailServerHost): where SmtpServer hands each received mail;
// MimeKit reads it.
using System.Buffers;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using SmtpServer;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace MailServer
{
	public class MailMessageStore : MessageStore
	{
		public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
		{
			using (MemoryStream stream = new MemoryStream(buffer.ToArray()))
			{
				MailServerHost.received(await MimeMessage.LoadAsync(stream, cancellationToken));
			}
			return SmtpResponse.Ok;
		}
	}
}
