// Stand-in for the studio's feedback mail server (PopupSendFeedback mails its form to ABVariables.FEEDBACK_SENDER_HOST:PORT
// over SMTP with STARTTLS and a login): a small SMTP server on 127.0.0.1 that hands the protocol to the NuGet package
// SmtpServer and the message to MimeKit (MailMessageStore), and prints each mail it receives. Its TLS certificate (for
// 127.0.0.1 and localhost) is signed by a CA made for the run, which Start adds to the user's trusted roots
// (X509Store Root, CurrentUser) and Stop, or the process's exit, removes again.
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.ComponentModel;
using SmtpServer.Net;

namespace MailServer
{
	public static class MailServerHost
	{
		const string CA_NAME = "Velrerio mail stand-in CA";
		/// <summary>One CA a run, named apart, so that runs side by side never find each other's CA in the shared store.</summary>
		static readonly string CA_SUBJECT = "CN=" + CA_NAME + " " + Guid.NewGuid().ToString("N");

		static readonly object s_lock = new object();
		static readonly List<MimeMessage> s_received = new List<MimeMessage>();
		static SmtpServer.SmtpServer s_server;
		static X509Certificate2 s_ca;

		/// <summary>Where log lines go; Console.WriteLine unless set.</summary>
		public static Action<string> Log { get; set; } = Console.WriteLine;
		public static string Host { get { return "127.0.0.1"; } }
		public static int Port { get; private set; }

		/// <summary>The mails received so far, oldest first.</summary>
		public static List<MimeMessage> Received
		{
			get { lock (s_lock) { return new List<MimeMessage>(s_received); } }
		}

		/// <summary>
		/// Trusts a new CA for this run and listens on 127.0.0.1:port (0 picks a free port); returns the bound port.
		/// Logins are taken as given (the sender's account is the A/B settings' own).
		/// </summary>
		public static int Start(int port = 0)
		{
			lock (s_lock)
			{
				if (s_server != null)
				{
					throw new InvalidOperationException("MailServer is already running on port " + Port);
				}
				X509Certificate2 certificate = create_certificates();
				trust(s_ca, true);
				AppDomain.CurrentDomain.ProcessExit += (sender, e) => Stop();

				EndpointListenerFactory listeners = new EndpointListenerFactory();
				ManualResetEventSlim started = new ManualResetEventSlim();
				listeners.EndpointStarted += (sender, e) =>
				{
					Port = ((IPEndPoint)e.LocalEndPoint).Port;
					started.Set();
				};
				ISmtpServerOptions options = new SmtpServerOptionsBuilder()
					.ServerName("localhost")
					.Endpoint(endpoint => endpoint.Endpoint(new IPEndPoint(IPAddress.Loopback, port)).Certificate(certificate).AuthenticationRequired().AllowUnsecureAuthentication(false))
					.Build();
				ServiceProvider services = new ServiceProvider();
				services.Add(listeners);
				services.Add(new MailMessageStore());
				services.Add(new DelegatingUserAuthenticator((user, password) => write_log("login " + user)));
				s_server = new SmtpServer.SmtpServer(options, services);
				// Started from the thread pool, so a caller's frame-pumped SynchronizationContext cannot block it.
				Task.Run(() => s_server.StartAsync(CancellationToken.None));
				if (!started.Wait(TimeSpan.FromSeconds(10)))
				{
					throw new InvalidOperationException("MailServer did not start");
				}
				write_log(string.Format("listening on {0}:{1} (STARTTLS, certificate from {2})", Host, Port, CA_SUBJECT));
				return Port;
			}
		}

		/// <summary>Stops listening and takes the run's CA out of the trusted roots.</summary>
		public static void Stop()
		{
			lock (s_lock)
			{
				if (s_server == null)
				{
					return;
				}
				s_server.Shutdown();
				s_server = null;
				trust(s_ca, false);
			}
		}

		internal static void received(MimeMessage message)
		{
			write_log("mail from " + message.From + " to " + message.To);
			write_log("subject: " + message.Subject);
			write_log("body:\n" + message.TextBody);
			foreach (MimeEntity attachment in message.Attachments)
			{
				write_log("attachment: " + (attachment is MimePart part ? part.FileName : attachment.ContentType.Name));
			}
			// Listed once read here: MimeKit parses parts on first use, which is not safe from two threads at once.
			lock (s_lock)
			{
				s_received.Add(message);
			}
		}

		internal static void write_log(string line)
		{
			Action<string> log = Log;
			if (log != null)
			{
				log("[Mail] " + line);
			}
		}

		/// <summary>The run's CA (kept in s_ca) and the server's certificate for 127.0.0.1 and localhost that it signs, valid for a day.</summary>
		static X509Certificate2 create_certificates()
		{
			DateTimeOffset now = DateTimeOffset.UtcNow;
			using (RSA ca_key = RSA.Create(2048))
			using (RSA key = RSA.Create(2048))
			{
				CertificateRequest ca_request = new CertificateRequest(CA_SUBJECT, ca_key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				ca_request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
				ca_request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
				X509Certificate2 ca = ca_request.CreateSelfSigned(now.AddMinutes(-5), now.AddDays(1));
				s_ca = X509CertificateLoader.LoadCertificate(ca.RawData);

				CertificateRequest request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
				names.AddIpAddress(IPAddress.Loopback);
				names.AddDnsName("localhost");
				request.CertificateExtensions.Add(names.Build());
				request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
				request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
				byte[] serial = new byte[8];
				RandomNumberGenerator.Fill(serial);
				using (X509Certificate2 signed = request.Create(ca, now.AddMinutes(-5), now.AddDays(1), serial))
				using (X509Certificate2 with_key = signed.CopyWithPrivateKey(key))
				{
					// Reloaded from PKCS#12 so that TLS can use the private key on every platform.
					return X509CertificateLoader.LoadPkcs12(with_key.Export(X509ContentType.Pkcs12), null);
				}
			}
		}

		/// <summary>Adds the CA to the user's trusted roots, or removes it; also removes this stand-in's CAs that have expired (left by a run that was killed).</summary>
		static void trust(X509Certificate2 ca, bool add)
		{
			using (X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
			{
				store.Open(OpenFlags.ReadWrite);
				foreach (X509Certificate2 old in store.Certificates.Find(X509FindType.FindBySubjectName, CA_NAME, false))
				{
					if (old.NotAfter < DateTime.Now)
					{
						store.Remove(old);
					}
				}
				if (add)
				{
					store.Add(ca);
				}
				else
				{
					store.Remove(ca);
				}
			}
		}
	}
}
