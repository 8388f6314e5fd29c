/*
 * Creates invoice items and the invoices that bill them, and reverses either later. NewItem stores
 * each item unbilled (no InvoiceId, status Active) and then attaches one rounded tax line per
 * TaxRule that applies to it. NewInvoice gathers items into one Unpaid invoice whose totals are
 * the sums of the items, and links each item to that invoice, which removes it from Unbilled.
 * Manual invoices build their items and the invoice in one call, while GenerateTodayInvoice bills
 * the backlog one invoice per user. Cancelling or charging back an item or its tax lowers the
 * linked invoice's totals through ChangeInvoice, which can mark the invoice Paid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.BillingConfig;
using BRARENEX.Workflow.Apis.Models.Invoice;
using BRARENEX.Workflow.Apis.Models.User;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using BRARENEX.Workflow.Data.Entities;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// Invoice items (taxed when made, by the rules of their product and the user's country) and the
    /// invoices that bill them.
    /// </summary>
    public class InvoiceTransaction : IInvoiceTransaction
    {
        public InvoiceDetailsModel GetInvoiceDetails(int invoiceId, string userName)
        {
            var user = DataStore.Find<UserDto>(u => u.UserName == userName);
            // Admins can read any invoice and other users only their own; any other id gives null.
            var invoice = DataStore.Find<InvoiceDetailDto>(i => i.Id == invoiceId && (user.IsAdmin || i.ApiUserId == user.Id));
            if (invoice == null)
            {
                return null;
            }
            var items = DataStore.Where<InvoiceItemDetailDto>(i => i.InvoiceId == invoiceId);
            // TaxDetails is flattened from every item's lines, including cancelled and
            // charged-back ones.
            return new InvoiceDetailsModel { Invoices = invoice, Items = items, TaxDetails = items.SelectMany(i => i.TaxDetails).ToList() };
        }

        public InvoiceListDto Invoices(InvoiceSearchDto searchDto)
        {
            // A context-imposed user id takes precedence over the requested one. When both are
            // null, every user's invoices are listed, and a null Status matches every status.
            var userId = searchDto.MyContext.ConditionalApiUserId ?? searchDto.ApiUserId;
            var invoices = DataStore.Where<InvoiceDetailDto>(i => (userId == null || i.ApiUserId == userId) && (searchDto.Status == null || i.Status == searchDto.Status))
                .OrderByDescending(i => i.Id).ToList();
            // Invoices are ordered newest first by Id, and TotalCount is taken before paging, so
            // it counts every match and not just the page.
            return new InvoiceListDto
            {
                TotalCount = invoices.Count,
                Data = invoices.Page(searchDto.PageNo, searchDto.PageSize).Select(i => new InvoiceDto { Invoice = i }).ToList()
            };
        }

        public ManualInvoiceDto CreateManualInvoice(ManualInvoiceDto invoice)
        {
            var user = User(invoice.ApiUserId);
            // A default CreationDate means none was given and becomes the current UTC time. The
            // same date is stamped on every item and on the invoice.
            var date = invoice.CreationDate == default(DateTime) ? DateTime.UtcNow : invoice.CreationDate;
            var items = invoice.Items.Select(i =>
            {
                // Each item is reassigned to the resolved user, whatever ApiUserId it arrived
                // with.
                i.ApiUserId = user.Id;
                i.CreationDate = date;
                return NewItem(i);
            }).ToList();
            var created = NewInvoice(user.Id, date, items);
            invoice.Id = created.Id;
            invoice.CreationDate = date;
            invoice.InvoiceTotalAmount = created.InvoiceTotalAmount;
            invoice.TotalTax = created.TotalTax;
            invoice.Items = items;
            invoice.Email = invoice.Email ?? user.Email;
            return invoice;
        }

        /// <summary>
        /// Bills each user's unbilled items made up to the processing date (today when not given) on one invoice.
        /// </summary>
        public List<InvoiceDetailDto> GenerateTodayInvoice(DateTime processingDate)
        {
            // Only calendar dates are compared, so an item made at any hour of the processing day
            // is billed, while one made the next day waits. Users with no unbilled items get no
            // invoice.
            var date = processingDate == default(DateTime) ? DateTime.UtcNow : processingDate;
            return Unbilled(null).Where(i => i.CreationDate.Date <= date.Date).GroupBy(i => i.ApiUserId)
                .Select(g => NewInvoice(g.Key, date, g.ToList())).ToList();
        }

        public InvoiceItemDetailDto CancelInvoiceItem(int id, int apiUserId)
        {
            // Cancel applies to any active item, billed or not, while chargeback applies only to
            // an item already on an invoice. Both return null otherwise.
            return Reverse(id, InvoiceItemDetailDto.Cancelled, i => true);
        }

        public InvoiceItemDetailDto ChargeBackInvoiceItem(int id, int apiUserId)
        {
            return Reverse(id, InvoiceItemDetailDto.ChargedBack, i => i.InvoiceId != null);
        }

        /// <summary>
        /// Takes an active item off its invoice's total; null when there is no such item.
        /// </summary>
        private static InvoiceItemDetailDto Reverse(int id, string status, Func<InvoiceItemDetailDto, bool> allowed)
        {
            // Only Active items can be reversed, so a second cancel or chargeback returns null
            // instead of subtracting the amount twice.
            var item = DataStore.Find<InvoiceItemDetailDto>(i => i.Id == id && i.Status == InvoiceItemDetailDto.Active);
            if (item == null || !allowed(item))
            {
                return null;
            }
            item.Status = status;
            DataStore.Update(item);
            // The invoice total drops by Amount × Quantity, with a null quantity counting as 0.
            // For example, Amount 20 with Quantity 3 lowers the total by 60. The invoice's tax is
            // left alone here because the tax methods reverse it separately.
            ChangeInvoice(item, -item.Amount * item.Quantity.GetValueOrDefault(), 0);
            return item;
        }

        public void InvoiceItemTaxCancel(int id, int apiUserId)
        {
            // Cancelling marks each active tax line Cancelled in place.
            ReverseTax(id, (item, line) => line.Status = InvoiceItemDetailDto.Cancelled);
        }

        public void InvoiceItemTaxChargeBack(int id, int apiUserId)
        {
            // Chargeback keeps the original lines and appends a negated copy of each, with status
            // ChargedBack.
            ReverseTax(id, (item, line) => item.TaxDetails.Add(new InvoiceTaxDetailsDto
            {
                InvoiceItemId = id, Name = line.Name, RuleId = line.RuleId, TaxName = line.TaxName, Rate = line.Rate,
                Amount = -line.Amount, Status = InvoiceItemDetailDto.ChargedBack
            }));
        }

        private static void ReverseTax(int id, Action<InvoiceItemDetailDto, InvoiceTaxDetailsDto> reverse)
        {
            var item = DataStore.Find<InvoiceItemDetailDto>(id);
            // The active lines are copied to a list before the reversal runs. Without that copy,
            // the chargeback's Add would change TaxDetails while it is being enumerated, and the
            // lines it adds would be picked up again.
            var lines = item.TaxDetails.Where(l => l.Status == InvoiceItemDetailDto.Active).ToList();
            lines.ForEach(l => reverse(item, l));
            // The tax removed is the sum of the original active lines. For example, lines of 1.50
            // and 0.75 lower both the item's and the invoice's TotalTax by 2.25.
            var tax = lines.Sum(l => l.Amount);
            item.TotalTax -= tax;
            DataStore.Update(item);
            ChangeInvoice(item, 0, -tax);
        }

        private static void ChangeInvoice(InvoiceItemDetailDto item, decimal amount, decimal tax)
        {
            // An unbilled item has no invoice, so nothing else changes.
            var invoice = item.InvoiceId == null ? null : DataStore.Find<InvoiceDetailDto>(item.InvoiceId.Value);
            if (invoice != null)
            {
                invoice.InvoiceTotalAmount += amount;
                invoice.TotalTax += tax;
                // Once the lowered totals bring BalanceDue to zero or below, the invoice is marked
                // Paid. Nothing here ever sets it back to Unpaid.
                if (invoice.BalanceDue <= 0)
                {
                    invoice.Status = InvoiceDetailDto.Paid;
                }
                DataStore.Update(invoice);
            }
        }

        public List<InvoiceItemDetailDto> GetUserUnbilledInvoiceItems(InvoiceItemSearchDto searchDto)
        {
            // A null search lists every user's unbilled items with the default paging.
            searchDto = searchDto ?? new InvoiceItemSearchDto();
            return Unbilled(searchDto.ApiUserId).Page(searchDto.PageNo, searchDto.PageSize);
        }

        public InvoiceItemDetailDto GetInvoiceItemDetails(int invoiceItemId)
        {
            return DataStore.Find<InvoiceItemDetailDto>(invoiceItemId);
        }

        /// <summary>
        /// The panel keeps no product record: a product is its id.
        /// </summary>
        public int? GetProductInfo(int? productId)
        {
            return productId;
        }

        public UserDto GetUserLocationInfo(int apiUserId)
        {
            return User(apiUserId);
        }

        public List<TaxRuleDto> GetInvoiceItemTaxRules(int? productId, UserDto location, DateTime processDate, int apiUserId)
        {
            // Rules apply only when the user's billing configuration enables tax. A rule matches
            // when its product, country and owner are each either unset or equal to the item's
            // product, the user's country and the user's id. For example, a rule with no product,
            // the user's country and no owner taxes every item of that user.
            return BillingTransaction.Config(location.Id).TaxEnabled
                ? DataStore.Where<TaxRuleDto>(r => (r.ProductId == null || r.ProductId == productId)
                    && (string.IsNullOrEmpty(r.Country) || r.Country == location.Country)
                    && (r.OwnerId == null || r.OwnerId == location.Id))
                : new List<TaxRuleDto>();
        }

        public List<UserDto> GetUnbilledUser(InvoiceItemSearchDto searchParams)
        {
            // These are users with at least one active item not yet on an invoice, each listed
            // once.
            var userIds = Unbilled(null).Select(i => i.ApiUserId).Distinct().ToList();
            return DataStore.Where<UserDto>(u => userIds.Contains(u.Id));
        }

        public InvoiceItemDetailDto GenerateManualInvoice(ManualInvoiceItemDto invoiceItem)
        {
            // The call only makes an unknown user throw NotFound, and its result is discarded.
            User(invoiceItem.ApiUserId);
            return NewItem(Mapper.Map<ManualInvoiceItemDto, InvoiceItemDetailDto>(invoiceItem));
        }

        public bool InDefault(int apiUserId)
        {
            return Overdue(apiUserId);
        }

        /// <summary>
        /// Whether the user has an unpaid invoice past its due date.
        /// </summary>
        public static bool Overdue(int apiUserId)
        {
            // A user is in default when an Unpaid invoice has a DueDate strictly before the
            // current UTC time.
            return DataStore.Find<InvoiceDetailDto>(i => i.ApiUserId == apiUserId && i.Status == InvoiceDetailDto.Unpaid && i.DueDate < DateTime.UtcNow) != null;
        }

        private static UserDto User(int apiUserId)
        {
            var user = DataStore.Find<UserDto>(apiUserId);
            if (user == null)
            {
                throw new SystemLevelException("User not found.", ErrorCodes.NotFound);
            }
            return user;
        }

        private static List<InvoiceItemDetailDto> Unbilled(int? apiUserId)
        {
            // Cancelled and charged-back items are never Active, so they are never billed.
            return DataStore.Where<InvoiceItemDetailDto>(i => i.InvoiceId == null && i.Status == InvoiceItemDetailDto.Active && (apiUserId == null || i.ApiUserId == apiUserId));
        }

        /// <summary>
        /// Stores an unbilled item with the tax of each rule that applies to it.
        /// </summary>
        private InvoiceItemDetailDto NewItem(InvoiceItemDetailDto item)
        {
            // Id and InvoiceId are cleared so that a caller's values can neither overwrite a
            // stored row nor attach the new item to an invoice.
            item.Id = 0;
            item.InvoiceId = null;
            item.Quantity = item.Quantity ?? 1;
            item.Status = InvoiceItemDetailDto.Active;
            item.CreationDate = item.CreationDate == default(DateTime) ? DateTime.UtcNow : item.CreationDate;
            // The tax lines carry item.Id, so the item is inserted before they are built and
            // updated after.
            DataStore.Insert(item);
            var amount = item.Amount * item.Quantity.Value;
            item.TaxDetails = GetInvoiceItemTaxRules(item.ProductId, User(item.ApiUserId), item.CreationDate, item.ApiUserId)
                .Select(r => new InvoiceTaxDetailsDto
                {
                    InvoiceItemId = item.Id, Name = item.TransactionName, RuleId = r.Id, TaxName = r.TaxRuleName, Rate = r.Rate,
                    Amount = Math.Round(amount * r.Rate / 100, 2), Status = InvoiceItemDetailDto.Active
                }).ToList();
            // TotalTax is the sum of the already rounded lines, so it can differ by a cent from
            // rounding the combined tax.
            item.TotalTax = item.TaxDetails.Sum(t => t.Amount);
            DataStore.Update(item);
            return item;
        }

        private static InvoiceDetailDto NewInvoice(int apiUserId, DateTime date, List<InvoiceItemDetailDto> items)
        {
            // The user's billing configuration supplies the currency and the number of due days,
            // so an invoice made on a given date is due that many days later.
            var config = BillingTransaction.Config(apiUserId);
            var invoice = DataStore.Insert(new InvoiceDetailDto
            {
                ApiUserId = apiUserId,
                CurrencyCode = DataStore.Find<Currency>(config.CurrencyId).Code,
                CreationDate = date,
                DueDate = date.AddDays(config.DueDays),
                InvoiceTotalAmount = items.Sum(i => i.Amount * i.Quantity.GetValueOrDefault()),
                TotalTax = items.Sum(i => i.TotalTax),
                Status = InvoiceDetailDto.Unpaid
            });
            // Each item is linked only after the invoice is inserted and has an Id, and linking
            // takes the item out of the unbilled list.
            foreach (var item in items)
            {
                item.InvoiceId = invoice.Id;
                DataStore.Update(item);
            }
            return invoice;
        }
    }
}
