/*
 * Drives the ExpressCheckout and Admin calls against the _payPal server object, whose ServerUri is
 * copied into a profile carrying the same credentials it was built with. xUnit builds a new class
 * instance for each test, so each test gets its own _payPal, and Dispose shuts it down. Pay runs a
 * full checkout (set, approval through _payPal.Approve, then payment), and the refund, search and
 * address tests start from the transaction it leaves. Failed calls are checked through Success and
 * the Errors list rather than through exceptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using Stubs.PayPal;
using Xunit;
using Admin = Evrelix.Net.PayPal.Admin;
using ExpressCheckout = Evrelix.Net.PayPal.ExpressCheckout;

namespace Evrelix.Tests
{
    public class PayPalTests : IDisposable
    {
        /// <summary>
        /// The three strings are the credentials _payPal accepts. _profile repeats them, and
        /// FailedCallsCarryTheirErrors changes one of them so the call is refused.
        /// </summary>
        private readonly PayPalStandIn _payPal = new PayPalStandIn("merchant", "secret", "sig");
        private readonly Net.PayPal.ProfileInfo _profile;

        public PayPalTests()
        {
            _profile = new Net.PayPal.ProfileInfo(false, "merchant", "secret", "sig", "56.0");
            // ServerUri is set after construction so that every call goes to _payPal's address.
            _profile.ServerUri = _payPal.ServerUri;
        }

        public void Dispose()
        {
            _payPal.Dispose();
        }

        /// <summary>Express Checkout from SetExpressCheckout to a completed payment of 30.00 with two items.</summary>
        private string Pay(string email, out string token, out string payerID)
        {
            ExpressCheckout.SetExpressCheckoutRequest set = new ExpressCheckout.SetExpressCheckoutRequest();
            set.Amount = 30M;
            set.MaximumAmount = 40M;
            set.CurrencyCode = "USD";
            set.BuyerEmail = email;
            // A random six-character suffix keeps invoice IDs distinct between calls.
            set.InvoiceID = "INV-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            set.ReturnUri = "http://shop.test/return";
            set.CancelUri = "http://shop.test/cancel";
            ExpressCheckout.SetExpressCheckoutResponse setResponse = ExpressCheckout.SetExpressCheckout(_profile, set);
            Assert.True(setResponse.Success);
            token = setResponse.Token;

            // Approve plays the buyer agreeing to the payment and returns the payer ID the payment
            // step needs. The street and zip given here are what VerifyAnAddress later matches
            // against.
            payerID = _payPal.Approve(token, email, "Ann", "Buyer", "1 Main St", "12345");

            ExpressCheckout.DoExpressCheckoutPaymentRequest pay = new ExpressCheckout.DoExpressCheckoutPaymentRequest();
            pay.Token = token;
            pay.PayerID = payerID;
            pay.Amount = 30M;
            // The items add up to ItemAmount: 2 × 10.00 + 1 × 10.00 = 30.00, which equals Amount.
            pay.ItemAmount = 30M;
            pay.CurrencyCode = "USD";
            pay.Items = new[]
            {
                new ExpressCheckout.DoExpressCheckoutPaymentRequest.OrderItem("Mug", "M1", 2, 10M, 0M),
                new ExpressCheckout.DoExpressCheckoutPaymentRequest.OrderItem("Cap", "C1", 1, 10M, 0M),
            };
            ExpressCheckout.DoExpressCheckoutPaymentResponse payResponse = ExpressCheckout.DoExpressCheckoutPayment(_profile, pay);
            // GetHeaderValues is passed as the assertion's message, so a failure shows what came
            // back.
            Assert.True(payResponse.Success, payResponse.GetHeaderValues());
            Assert.Equal(30M, payResponse.Amount);
            Assert.Equal("Completed", payResponse.PaymentStatus);
            return payResponse.TransactionID;
        }

        [Fact]
        public void ExpressCheckoutFromStartToPayment()
        {
            ExpressCheckout.SetExpressCheckoutRequest set = new ExpressCheckout.SetExpressCheckoutRequest();
            set.Amount = 30M;
            set.CurrencyCode = "USD";
            set.BuyerEmail = "ann@example.test";
            set.InvoiceID = "INV-1";
            set.ReturnUri = "http://shop.test/return";
            set.CancelUri = "http://shop.test/cancel";
            string token = ExpressCheckout.SetExpressCheckout(_profile, set).Token;
            Assert.StartsWith("EC-", token);

            // RedirectToPayPalCheckout needs an HttpContext. One is built from a bare HttpRequest
            // and an HttpResponse writing to a StringWriter, and only RedirectLocation is read
            // back.
            HttpContext context = new HttpContext(new HttpRequest("", "http://shop.test/checkout", ""), new HttpResponse(new StringWriter()));
            ExpressCheckout.RedirectToPayPalCheckout(context, _profile, token);
            Assert.Equal("https://www.sandbox.paypal.com/cgi-bin/webscr?cmd=_express-checkout&token=" + token, context.Response.RedirectLocation);

            ExpressCheckout.GetExpressCheckoutDetailsResponse details = ExpressCheckout.GetExpressCheckoutDetails(_profile, token);
            Assert.True(details.Success);
            Assert.Equal("INV-1", details.InvoiceID);
            // Before approval there is no payer, so PayerID is empty and paying as NOBODY fails.
            Assert.Equal(string.Empty, details.PayerID);

            ExpressCheckout.DoExpressCheckoutPaymentRequest pay = new ExpressCheckout.DoExpressCheckoutPaymentRequest();
            pay.Token = token;
            pay.PayerID = "NOBODY";
            pay.Amount = 30M;
            pay.CurrencyCode = "USD";
            Assert.False(ExpressCheckout.DoExpressCheckoutPayment(_profile, pay).Success);

            string payerID = _payPal.Approve(token, "ann@example.test", "Ann", "Buyer", "1 Main St", "12345");
            details = ExpressCheckout.GetExpressCheckoutDetails(_profile, token);
            // After Approve, the details carry the payer ID it returned and the shipping street it
            // was given.
            Assert.Equal(payerID, details.PayerID);
            Assert.Equal("1 Main St", details.ShipToStreet);

            pay.PayerID = details.PayerID;
            // The second item has a null number, and the payment still succeeds.
            pay.Items = new[]
            {
                new ExpressCheckout.DoExpressCheckoutPaymentRequest.OrderItem("Mug", "M1", 2, 10M, 0M),
                new ExpressCheckout.DoExpressCheckoutPaymentRequest.OrderItem("Cap", null, 1, 10M, 0M),
            };
            ExpressCheckout.DoExpressCheckoutPaymentResponse paid = ExpressCheckout.DoExpressCheckoutPayment(_profile, pay);
            Assert.True(paid.Success, paid.GetHeaderValues());
            Assert.NotEqual(string.Empty, paid.TransactionID);
            Assert.Equal(30M, paid.Amount);
            Assert.Equal("Completed", paid.PaymentStatus);
            Assert.Equal("USD", paid.CurrencyCode);
        }

        [Fact]
        public void RefundFullAndPartial()
        {
            string token, payerID;
            string partial = Pay("bob@example.test", out token, out payerID);
            Net.PayPal.Admin.RefundTransactionRequest refund = new Admin.RefundTransactionRequest();
            refund.TransactionID = partial;
            refund.IsFullRefund = false;
            // Refunding 12.50 of 30.00 leaves 17.50 refundable and sets the status to Partially
            // Refunded.
            refund.Amount = 12.5M;
            refund.CurrencyCode = "USD";
            Net.PayPal.Admin.RefundTransactionResponse response = Admin.RefundTransaction(_profile, refund);
            Assert.True(response.Success, response.GetHeaderValues());
            Assert.Equal(12.5M, response.GrossRefundAmount);
            Assert.NotEqual(string.Empty, response.RefundTransactionID);
            Assert.Equal("Partially Refunded", Admin.GetTransactionDetails(_profile, partial).PaymentStatus);

            // 20.00 is more than the 17.50 left, so this refund is refused.
            refund.Amount = 20M;
            Assert.False(Admin.RefundTransaction(_profile, refund).Success);

            // A full refund returns what is left, 17.50, even though Amount still says 20. The net
            // amount is the gross minus the fee refunded.
            refund.IsFullRefund = true;
            response = Admin.RefundTransaction(_profile, refund);
            Assert.True(response.Success);
            Assert.Equal(17.5M, response.GrossRefundAmount);
            Assert.Equal(response.GrossRefundAmount - response.FeeRefundAmount, response.NetRefundAmount);
            Assert.Equal("Refunded", Admin.GetTransactionDetails(_profile, partial).PaymentStatus);
        }

        [Fact]
        public void TransactionDetailsAndSearch()
        {
            // The search window opens a minute before the payment and closes a minute after it.
            // Moving EndDate back to start later puts the payment outside the window, and that
            // search comes back empty.
            DateTime start = DateTime.Now.AddMinutes(-1);
            string token, payerID;
            string id = Pay("cat@example.test", out token, out payerID);

            Net.PayPal.Admin.GetTransactionDetailsResponse details = Admin.GetTransactionDetails(_profile, id);
            Assert.True(details.Success);
            Assert.Equal(30M, details.Amount);
            Assert.Equal("cat@example.test", details.Email);
            Assert.Equal(payerID, details.PayerID);
            // Two items, as sent by Pay.
            Assert.Equal(2, details.Items.Length);

            Net.PayPal.Admin.TransactionSearchRequest search = new Admin.TransactionSearchRequest();
            search.StartDate = start;
            search.EndDate = DateTime.Now.AddMinutes(1);
            search.BuyerEmail = "cat@example.test";
            Net.PayPal.Admin.TransactionSearchResponse found = Admin.TransactionSearch(_profile, search);
            Assert.True(found.Success);
            Assert.Equal(new[] { id }, found.Transactions.Select(t => t.TransactionID).ToArray());

            search.EndDate = start;
            Assert.Empty(Admin.TransactionSearch(_profile, search).Transactions);
        }

        [Fact]
        public void MassPaySeveralRecipients()
        {
            DateTime start = DateTime.Now.AddMinutes(-1);
            Net.PayPal.Admin.MassPayRequest request = new Admin.MassPayRequest();
            request.CurrencyCode = "USD";
            // Two payments go out; the search by the second email finds only its 7.25.
            request.Recipients = new[]
            {
                new Admin.MassPayRequest.MassPayRecipient("one@example.test", 5M, "thanks", "U1"),
                new Admin.MassPayRequest.MassPayRecipient("two@example.test", 7.25M, string.Empty, string.Empty),
            };
            Assert.True(Admin.MassPay(_profile, request).Success);

            Net.PayPal.Admin.TransactionSearchRequest search = new Admin.TransactionSearchRequest();
            search.StartDate = start;
            search.EndDate = DateTime.Now.AddMinutes(1);
            search.BuyerEmail = "two@example.test";
            Assert.Equal(new[] { 7.25M }, Admin.TransactionSearch(_profile, search).Transactions.Select(t => t.Amount).ToArray());

            // An empty recipient list is refused.
            request.Recipients = new Admin.MassPayRequest.MassPayRecipient[0];
            Assert.False(Admin.MassPay(_profile, request).Success);
        }

        [Fact]
        public void VerifyAnAddress()
        {
            string token, payerID;
            Pay("dan@example.test", out token, out payerID);
            // The street and zip are the ones given to Approve in Pay, so both match and the email
            // is confirmed.
            Net.PayPal.Admin.AddressVerifyRequest request = new Admin.AddressVerifyRequest { Email = "dan@example.test", Street = "1 Main St", Zip = "12345" };
            Net.PayPal.Admin.AddressVerifyResponse matched = Admin.AddressVerify(_profile, request);
            Assert.True(matched.Success);
            Assert.Equal(Net.PayPal.Admin.AddressVerifyResponse.ConfirmationCodeResult.Confirmed, matched.ConfirmationCode);
            Assert.Equal(Net.PayPal.Admin.AddressVerifyResponse.MatchResult.Matched, matched.StreetMatch);
            Assert.Equal(Net.PayPal.Admin.AddressVerifyResponse.MatchResult.Matched, matched.ZipMatch);

            // A different zip gives Unmatched, and an email that never paid gives Unconfirmed.
            request.Zip = "99999";
            Assert.Equal(Net.PayPal.Admin.AddressVerifyResponse.MatchResult.Unmatched, Admin.AddressVerify(_profile, request).ZipMatch);
            request.Email = "nobody@example.test";
            Assert.Equal(Net.PayPal.Admin.AddressVerifyResponse.ConfirmationCodeResult.Unconfirmed, Admin.AddressVerify(_profile, request).ConfirmationCode);
        }

        [Fact]
        public void FailedCallsCarryTheirErrors()
        {
            // Same account and signature with a wrong password: the call fails with a single error
            // whose code and long message the test fixes.
            Net.PayPal.ProfileInfo wrong = new Net.PayPal.ProfileInfo(false, "merchant", "guess", "sig", "56.0");
            wrong.ServerUri = _payPal.ServerUri;
            Net.PayPal.Admin.GetTransactionDetailsResponse refused = Admin.GetTransactionDetails(wrong, "TX1");
            Assert.False(refused.Success);
            Assert.Equal("10002", refused.Errors.Single().Code);
            Assert.Equal("Security header is not valid", refused.Errors[0].LongMessage);

            // An unknown token fails with one error of severity Error, and the response still
            // carries a correlation ID.
            ExpressCheckout.GetExpressCheckoutDetailsResponse unknown = ExpressCheckout.GetExpressCheckoutDetails(_profile, "EC-UNKNOWN");
            Assert.False(unknown.Success);
            Assert.Equal("10410", unknown.Errors.Single().Code);
            Assert.Equal("Error", unknown.Errors[0].SeverityCode);
            Assert.NotEqual(string.Empty, unknown.CorrelationID);
        }
    }
}
