// Stand-in for PayPal's NVP API (api-3t.paypal.com/nvp), which this machine cannot reach and which, as a
// billing service, is not rebuilt. It is one small HTTP listener on 127.0.0.1 that tests start and stop
// in-process; a ProfileInfo is pointed at it through ServerUri. It checks the caller's credentials and answers
// Express Checkout, transaction, refund, MassPay and AddressVerify calls from what it was sent and what it
// holds. A checkout stays unpaid until a test's own call to Approve stands in for the buyer at PayPal.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace Stubs.PayPal
{
    /// <summary>
    /// Serves NVP calls over HTTP on a loopback port, found by binding a throwaway TcpListener to
    /// port 0 and releasing it. A single background thread takes requests one at a time, parses
    /// each form body, builds the reply under the _orders lock and writes it back URL-encoded.
    /// Approve takes the same lock, since it changes an order from the test's own thread. Orders
    /// stay in _orders, keyed by token, until DoExpressCheckoutPayment turns them into entries of
    /// _transactions, which refunds, searches and lookups then read.
    /// </summary>
    public sealed class PayPalStandIn : IDisposable
    {
        private sealed class Payer
        {
            public string PayerID, Email, FirstName, LastName, Street, Zip;
        }

        private sealed class Order
        {
            public string Token;
            public NameValueCollection Fields;
            public Payer Payer;
        }

        private sealed class Transaction
        {
            public string ID, Type, Status, Currency, InvoiceID;
            public decimal Amount, Fee, Refunded;
            public DateTime Time;
            public Payer Payer;
            public NameValueCollection Items = new NameValueCollection();
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _user, _password, _signature;
        private readonly Dictionary<string, Order> _orders = new Dictionary<string, Order>();
        private readonly List<Transaction> _transactions = new List<Transaction>();
        private int _next = 1000;

        public PayPalStandIn(string user, string password, string signature)
        {
            _user = user;
            _password = password;
            _signature = signature;

            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            ServerUri = "http://127.0.0.1:" + port + "/nvp/";
            _listener.Prefixes.Add(ServerUri);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The NVP endpoint to set on a ProfileInfo.
        /// </summary>
        public string ServerUri { get; private set; }

        /// <summary>
        /// The buyer approves the checkout of a token at PayPal; DoExpressCheckoutPayment stays unpaid until then.
        /// </summary>
        public string Approve(string token, string email, string firstName, string lastName, string street, string zip)
        {
            lock (_orders)
            {
                Payer payer = new Payer { PayerID = "PAYER" + Interlocked.Increment(ref _next), Email = email, FirstName = firstName, LastName = lastName, Street = street, Zip = zip };
                _orders[token].Payer = payer;
                return payer.PayerID;
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch { return; }

                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                List<KeyValuePair<string, string>> answer;
                lock (_orders) { answer = Answer(HttpUtility.ParseQueryString(body)); }

                byte[] bytes = Encoding.ASCII.GetBytes(string.Join("&", answer.Select(pair => pair.Key + "=" + HttpUtility.UrlEncode(pair.Value)).ToArray()));
                try
                {
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch { }
            }
        }

        private static List<KeyValuePair<string, string>> Pairs(string ack, string version)
        {
            return new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("TIMESTAMP", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ")),
                new KeyValuePair<string, string>("CORRELATIONID", Guid.NewGuid().ToString("N").Substring(0, 13)),
                new KeyValuePair<string, string>("ACK", ack),
                new KeyValuePair<string, string>("VERSION", version ?? string.Empty),
                new KeyValuePair<string, string>("BUILD", "1"),
            };
        }

        private static List<KeyValuePair<string, string>> Failure(string version, string code, string shortMessage, string longMessage)
        {
            List<KeyValuePair<string, string>> answer = Pairs("Failure", version);
            answer.Add(new KeyValuePair<string, string>("L_ERRORCODE0", code));
            answer.Add(new KeyValuePair<string, string>("L_SHORTMESSAGE0", shortMessage));
            answer.Add(new KeyValuePair<string, string>("L_LONGMESSAGE0", longMessage));
            answer.Add(new KeyValuePair<string, string>("L_SEVERITYCODE0", "Error"));
            return answer;
        }

        private static void Add(List<KeyValuePair<string, string>> answer, string name, object value)
        {
            answer.Add(new KeyValuePair<string, string>(name, value is decimal ? ((decimal)value).ToString("0.00", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture)));
        }

        private static decimal Amount(string value)
        {
            return decimal.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture);
        }

        private string NewID(string prefix)
        {
            return prefix + Interlocked.Increment(ref _next).ToString("D8");
        }

        private List<KeyValuePair<string, string>> Answer(NameValueCollection request)
        {
            string version = request["VERSION"];
            if (request["USER"] != _user || request["PWD"] != _password || request["SIGNATURE"] != _signature)
            {
                return Failure(version, "10002", "Security error", "Security header is not valid");
            }

            List<KeyValuePair<string, string>> answer = Pairs("Success", version);
            Order order = null;
            Transaction transaction = null;
            if (request["TOKEN"] != null && !_orders.TryGetValue(request["TOKEN"], out order))
            {
                return Failure(version, "10410", "Invalid token", "Invalid token.");
            }
            if (request["TRANSACTIONID"] != null && request["METHOD"] != "TransactionSearch")
            {
                transaction = _transactions.FirstOrDefault(t => t.ID == request["TRANSACTIONID"]);
                if (transaction == null)
                {
                    return Failure(version, "10004", "Invalid transaction ID value", "The transaction id is not valid");
                }
            }

            switch (request["METHOD"])
            {
                case "SetExpressCheckout":
                    order = new Order { Token = NewID("EC-"), Fields = request };
                    _orders.Add(order.Token, order);
                    Add(answer, "TOKEN", order.Token);
                    return answer;

                case "GetExpressCheckoutDetails":
                    Add(answer, "TOKEN", order.Token);
                    Add(answer, "INVNUM", order.Fields["INVNUM"]);
                    Add(answer, "CUSTOM", order.Fields["CUSTOM"]);
                    if (order.Payer == null)
                    {
                        Add(answer, "EMAIL", order.Fields["EMAIL"]);
                        return answer;
                    }
                    Add(answer, "EMAIL", order.Payer.Email);
                    Add(answer, "PAYERID", order.Payer.PayerID);
                    Add(answer, "PAYERSTATUS", "verified");
                    Add(answer, "FIRSTNAME", order.Payer.FirstName);
                    Add(answer, "LASTNAME", order.Payer.LastName);
                    Add(answer, "SHIPTONAME", order.Payer.FirstName + " " + order.Payer.LastName);
                    Add(answer, "SHIPTOSTREET", order.Payer.Street);
                    Add(answer, "SHIPTOZIP", order.Payer.Zip);
                    Add(answer, "ADDRESSSTATUS", "Confirmed");
                    return answer;

                case "DoExpressCheckoutPayment":
                    if (order.Payer == null || order.Payer.PayerID != request["PAYERID"])
                    {
                        return Failure(version, "10419", "Express Checkout PayerID is missing.", "The buyer has not approved this payment.");
                    }
                    transaction = new Transaction { ID = NewID("TX"), Type = "Payment", Status = "Completed", Currency = request["CURRENCYCODE"], InvoiceID = request["INVNUM"] ?? order.Fields["INVNUM"], Amount = Amount(request["AMT"]), Time = DateTime.Now, Payer = order.Payer };
                    // The fee here is always 2.9% plus 0.30, rounded to cents, in whatever
                    // currency was sent: AMT 10.00 gives 0.29 + 0.30 = 0.59. PayPal's fees vary
                    // with the account and the country.
                    transaction.Fee = Math.Round(transaction.Amount * 0.029M + 0.30M, 2);
                    foreach (string name in request.AllKeys.Where(key => key.StartsWith("L_")))
                    {
                        transaction.Items[name] = request[name];
                    }
                    _transactions.Add(transaction);
                    _orders.Remove(order.Token);
                    Add(answer, "TOKEN", order.Token);
                    Add(answer, "TRANSACTIONID", transaction.ID);
                    Add(answer, "TRANSACTIONTYPE", "expresscheckout");
                    Add(answer, "PAYMENTTYPE", "instant");
                    Add(answer, "ORDERTIME", transaction.Time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"));
                    Add(answer, "AMT", transaction.Amount);
                    Add(answer, "FEEAMT", transaction.Fee);
                    Add(answer, "TAXAMT", Amount(request["TAXAMT"] ?? "0"));
                    Add(answer, "CURRENCYCODE", transaction.Currency);
                    Add(answer, "PAYMENTSTATUS", transaction.Status);
                    Add(answer, "PENDINGREASON", "None");
                    Add(answer, "REASONCODE", "None");
                    return answer;

                case "GetTransactionDetails":
                    Add(answer, "TRANSACTIONID", transaction.ID);
                    Add(answer, "TRANSACTIONTYPE", transaction.Type == "Payment" ? "expresscheckout" : "masspay");
                    Add(answer, "PAYMENTTYPE", "instant");
                    Add(answer, "ORDERTIME", transaction.Time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"));
                    Add(answer, "AMT", transaction.Amount);
                    Add(answer, "FEEAMT", transaction.Fee);
                    Add(answer, "CURRENCYCODE", transaction.Currency);
                    Add(answer, "PAYMENTSTATUS", transaction.Status);
                    Add(answer, "EMAIL", transaction.Payer.Email);
                    Add(answer, "PAYERID", transaction.Payer.PayerID);
                    Add(answer, "FIRSTNAME", transaction.Payer.FirstName);
                    Add(answer, "LASTNAME", transaction.Payer.LastName);
                    if (transaction.InvoiceID != null) Add(answer, "INVNUM", transaction.InvoiceID);
                    foreach (string name in transaction.Items.AllKeys)
                    {
                        // Each item's name comes back as its description.
                        Add(answer, name.Replace("L_NAME", "L_DESC"), transaction.Items[name]);
                    }
                    return answer;

                case "TransactionSearch":
                    // ENDDATE must be sent here because DateTime.Parse reads it unconditionally,
                    // whereas PayPal treats ENDDATE as optional.
                    DateTime start = DateTime.Parse(request["STARTDATE"], CultureInfo.InvariantCulture), end = DateTime.Parse(request["ENDDATE"], CultureInfo.InvariantCulture);
                    int index = 0;
                    foreach (Transaction found in _transactions)
                    {
                        bool success = found.Status != "Refunded";
                        // A request without STATUS lists only fully refunded entries, since null
                        // never equals "Success". PayPal lists every status when STATUS is absent.
                        if (found.Time < start || found.Time > end || (request["STATUS"] == "Success") != success ||
                            (request["TRANSACTIONID"] != null && request["TRANSACTIONID"] != found.ID) ||
                            (request["EMAIL"] != null && request["EMAIL"] != found.Payer.Email) ||
                            (request["INVNUM"] != null && request["INVNUM"] != found.InvoiceID))
                        {
                            continue;
                        }
                        Add(answer, "L_TIMESTAMP" + index, found.Time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"));
                        Add(answer, "L_TIMEZONE" + index, "GMT");
                        Add(answer, "L_TYPE" + index, found.Type);
                        Add(answer, "L_EMAIL" + index, found.Payer.Email);
                        Add(answer, "L_NAME" + index, (found.Payer.FirstName + " " + found.Payer.LastName).Trim());
                        Add(answer, "L_TRANSACTIONID" + index, found.ID);
                        Add(answer, "L_STATUS" + index, found.Status);
                        Add(answer, "L_AMT" + index, found.Amount);
                        Add(answer, "L_FEEAMT" + index, -found.Fee);
                        Add(answer, "L_NETAMT" + index, found.Amount - found.Fee);
                        index++;
                    }
                    return answer;

                case "RefundTransaction":
                    decimal left = transaction.Amount - transaction.Refunded;
                    decimal gross = request["REFUNDTYPE"] == "Partial" ? Amount(request["AMT"]) : left;
                    if (gross <= 0 || gross > left)
                    {
                        return Failure(version, "10009", "Transaction refused", "The partial refund amount must be less than or equal to the remaining amount");
                    }
                    decimal feeRefund = Math.Round(transaction.Fee * gross / transaction.Amount, 2);
                    transaction.Refunded += gross;
                    transaction.Status = transaction.Refunded == transaction.Amount ? "Refunded" : "Partially Refunded";
                    Add(answer, "REFUNDTRANSACTIONID", NewID("RF"));
                    Add(answer, "GROSSREFUNDAMT", gross);
                    Add(answer, "FEEREFUNDAMT", feeRefund);
                    Add(answer, "NETREFUNDAMT", gross - feeRefund);
                    return answer;

                case "MassPay":
                    if (request["L_EMAIL0"] == null)
                    {
                        return Failure(version, "10004", "Transaction refused because of an invalid argument", "The number of input records is less than or equal to zero");
                    }
                    for (int i = 0; request["L_EMAIL" + i] != null; i++)
                    {
                        // Each recipient becomes a completed transaction at once, with no fee and
                        // a payer known only by email. PayPal carries out mass payments later and
                        // does not return per-recipient IDs in the reply.
                        _transactions.Add(new Transaction { ID = NewID("MP"), Type = "MassPay", Status = "Completed", Currency = request["CURRENCYCODE"], InvoiceID = request["L_UNIQUEID" + i], Amount = Amount(request["L_AMT" + i]), Time = DateTime.Now, Payer = new Payer { Email = request["L_EMAIL" + i] } });
                    }
                    return answer;

                case "AddressVerify":
                    // Only payers set through Approve can match, and they are found by email. The
                    // country is always reported as US, whereas PayPal checks the address against
                    // its own account records.
                    Payer payer = _orders.Values.Select(o => o.Payer).Concat(_transactions.Select(t => t.Payer)).FirstOrDefault(p => p != null && p.Street != null && p.Email == request["EMAIL"]);
                    Add(answer, "CONFIRMATIONCODE", payer == null ? "Unconfirmed" : "Confirmed");
                    Add(answer, "STREETMATCH", payer == null ? "None" : payer.Street == request["STREET"] ? "Matched" : "Unmatched");
                    Add(answer, "ZIPMATCH", payer == null ? "None" : payer.Zip == request["ZIP"] ? "Matched" : "Unmatched");
                    Add(answer, "COUNTRYCODE", "US");
                    Add(answer, "TOKEN", NewID("AV-"));
                    return answer;

                default:
                    return Failure(version, "81002", "Unspecified Method", "Method Specified is not Supported");
            }
        }
    }
}
