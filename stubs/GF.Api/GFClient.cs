// Small working replacement of the broker's client library: the client and its parts, with the
// broker behind them as a plain in-memory stand-in that keeps accounts, contracts and orders.
using System;
using System.Collections.Generic;
using System.Linq;
using GF.Api.Accounts;
using GF.Api.Contracts;
using GF.Api.Currencies;
using GF.Api.Orders;
using GF.Api.Orders.Commands;
using GF.Api.Orders.Drafts;
using GF.Api.Orders.Drafts.Validation;
using GF.Api.Orders.Fills;
using GF.Api.Values.Orders;

namespace GF.Api
{
    public delegate void GFEventHandler<TArgs>(IGFClient client, TArgs e);

    public interface IGFClient
    {
        Threading Threading { get; }
        Connection Connection { get; }
        AccountsApi Accounts { get; }
        ContractsApi Contracts { get; }
        OrdersApi Orders { get; }
    }

    public class GFClient : IGFClient
    {
        public GFClient()
        {
            Connection = new Connection(this);
            Accounts = new AccountsApi(this);
            Orders = new OrdersApi(this);
        }

        public Threading Threading { get; } = new Threading();
        public Connection Connection { get; }
        public AccountsApi Accounts { get; }
        public ContractsApi Contracts { get; } = new ContractsApi();
        public OrdersApi Orders { get; }

        // The broker's and exchange's side, for the example and the tests.
        public Account AddAccount(string spec, string currency, double rate, double cash, string clearingHouse)
        {
            var account = new Account
                          {
                              ID = Accounts.m_accounts.Count + 1,
                              Spec = spec,
                              ClearingHouse = new ClearingHouse { Name = clearingHouse },
                              TotalBalance = new Balance
                                             {
                                                 Currency = new Currency { Name = currency, CurrentPrice = rate, IsDefault = currency == "USD" },
                                                 Cash = cash
                                             }
                          };
            Accounts.m_accounts.Add(account);
            return account;
        }

        public Contract AddContract(string symbol, string exchange)
        {
            var contract = new Contract { ID = Contracts.m_contracts.Count + 1, Symbol = symbol, Exchange = new Exchange { Name = exchange } };
            Contracts.m_contracts.Add(contract);
            return contract;
        }

        public Order AddOrder(Order order) => Orders.Add(order);

        public Fill Fill(int orderId, int quantity, double price) => Orders.Fill(orderId, quantity, price);

        public void SetCash(string spec, double cash) => Accounts.SetCash(spec, cash);
    }

    public class Threading
    {
        // The stand-in has no thread of its own, so the work runs at once on the caller's thread.
        public void BeginInvoke(Action action)
        {
            action();
        }
    }

    public class Connection
    {
        public Connection(IGFClient client)
        { Aggregate = new Aggregate(client); }

        public Aggregate Aggregate { get; }
    }

    public class Aggregate
    {
        readonly IGFClient m_client;

        public Aggregate(IGFClient client)
        { m_client = client; }

        public bool IsConnected { get; set; }

        public event GFEventHandler<EventArgs> LoginCompleted;

        public void Connect(string userName, string password)
        {
            // The sign-in is a plain stand-in: it accepts the login.
            IsConnected = true;
            // The user name and password are never checked, and LoginCompleted is raised before
            // Connect returns, on the caller's thread. The real GF.Api client has to reach the
            // broker's server first, and there the login can fail.
            LoginCompleted?.Invoke(m_client, EventArgs.Empty);
        }
    }

    public class ContractsApi
    {
        internal readonly List<Contract> m_contracts = new List<Contract>();

        public IContract Get(string symbol) => m_contracts.FirstOrDefault(x => x.Symbol == symbol);
    }

    public class AccountsApi
    {
        readonly IGFClient m_client;
        internal readonly List<Account> m_accounts = new List<Account>();

        public AccountsApi(IGFClient client)
        { m_client = client; }

        public event GFEventHandler<AccountEventArgs> BalanceChanged;
        public event GFEventHandler<AccountEventArgs> AvgPositionChanged;
        public event GFEventHandler<AccountEventArgs> AccountSummaryChanged;

        public IReadOnlyList<IAccount> Get() => m_accounts;

        internal void SetCash(string spec, double cash)
        {
            var account = m_accounts.First(x => x.Spec == spec);
            account.TotalBalance.Cash = cash;
            BalanceChanged?.Invoke(m_client, new AccountEventArgs { Account = account });
        }

        /// <summary>
        /// Moves the account's average position by a signed fill volume.
        /// </summary>
        internal void MovePosition(IAccount account, IContract contract, int volume, double price)
        {
            if (!account.AvgPositions.TryGetValue(contract, out var position))
                account.AvgPositions[contract] = position = new AvgPosition();
            var net = position.Net;
            var total = net.Volume + volume;
            // Adding to the open side averages the price, reducing it keeps the price, and
            // crossing zero opens the rest at the fill's price.
            if (total == 0)
                net.Price = 0;
            else if (Math.Sign(net.Volume) != -Math.Sign(volume))
                net.Price = (net.Volume * net.Price + volume * price) / total;
            else if (Math.Sign(total) != Math.Sign(net.Volume))
                net.Price = price;
            // Only Net.Volume and Net.Price change in this stub, and Gain, OTE, SettlePnL and the
            // commission fields stay 0. The real GF.Api fills these from the broker's data.
            net.Volume = total;
            AvgPositionChanged?.Invoke(m_client, new AccountEventArgs { Account = account });
            AccountSummaryChanged?.Invoke(m_client, new AccountEventArgs { Account = account });
        }
    }

    public class OrdersApi
    {
        readonly GFClient m_client;
        readonly List<Order> m_orders = new List<Order>();
        int m_lastOrderId;
        int m_lastFillId;

        public OrdersApi(GFClient client)
        { m_client = client; }

        public event GFEventHandler<OrderConfirmedEventArgs> OrderConfirmed;
        public event GFEventHandler<CommandUpdatedEventArgs> CommandUpdated;
        public event GFEventHandler<OrderStateChangedEventArgs> OrderStateChanged;
        public event GFEventHandler<OrderFilledEventArgs> OrderFilled;

        public DraftsApi Drafts { get; } = new DraftsApi();

        public IReadOnlyList<IOrder> Get() => m_orders;

        public IOrder Get(OrderID id) => m_orders.FirstOrDefault(x => x.ID.Value == id.Value);

        public void SendOrder(OrderDraft draft)
        {
            var order = Add(new Order
                            {
                                Account = m_client.Accounts.m_accounts.First(x => x.ID == draft.AccountID),
                                Contract = m_client.Contracts.m_contracts.First(x => x.ID == draft.ContractID),
                                Side = draft.Side,
                                Type = draft.Type,
                                Quantity = draft.Quantity,
                                Flags = draft.Flags,
                                Price = draft.Price,
                                Price2 = draft.Price2,
                                Comments = draft.Comments,
                                Timestamp = DateTime.Now,
                                CurrentState = OrderState.Working
                            });
            // Every order is stored as Working and confirmed before SendOrder returns. The real
            // GF.Api sends the order to the server, which can reject it.
            OrderConfirmed?.Invoke(m_client, new OrderConfirmedEventArgs { Order = order });
        }

        public void ModifyOrder(ModifyOrderDraft draft)
        {
            var order = Find(draft.OrderID.Value);
            // Only a working order takes a replace.
            var working = order.CurrentState == OrderState.Working;
            if (working)
            {
                order.Type = draft.Type;
                order.Quantity = draft.Quantity;
                order.Flags = draft.Flags;
                order.Price = draft.Price;
                order.Price2 = draft.Price2;
            }
            var command = new Command { Type = CommandType.Replace, State = working ? CommandState.Confirmed : CommandState.Rejected };
            CommandUpdated?.Invoke(m_client, new CommandUpdatedEventArgs { Order = order, Command = command });
        }

        public void CancelOrder(OrderID id, SubmissionType submissionType)
        {
            var order = Find(id.Value);
            order.CurrentState = OrderState.Cancelled;
            OrderStateChanged?.Invoke(m_client, new OrderStateChangedEventArgs { Order = order });
        }

        Order Find(int id) => m_orders.First(x => x.ID.Value == id);

        internal Order Add(Order order)
        {
            order.ID = OrderID.Create(++m_lastOrderId);
            m_orders.Add(order);
            return order;
        }

        internal Fill Fill(int orderId, int quantity, double price)
        {
            var order = Find(orderId);
            var fill = new Fill { ID = new FillID { Value = ++m_lastFillId }, Contract = order.Contract, Quantity = quantity, Price = price, Timestamp = DateTime.Now };
            order.Fills.Add(fill);
            OrderFilled?.Invoke(m_client, new OrderFilledEventArgs { Order = order, Fill = fill });
            if (order.Fills.TotalQuantity >= order.Quantity)
            {
                order.CurrentState = OrderState.Completed;
                OrderStateChanged?.Invoke(m_client, new OrderStateChangedEventArgs { Order = order });
            }
            var buy = order.Side == OrderSide.Buy || order.Side == OrderSide.BuyCover;
            m_client.Accounts.MovePosition(order.Account, order.Contract, buy ? quantity : -quantity, price);
            return fill;
        }
    }

    public class DraftsApi
    {
        /// <summary>
        /// One error for each broken rule.
        /// </summary>
        public List<OrderDraftValidationError> Validate(OrderDraft draft)
        {
            var errors = new List<OrderDraftValidationError>();
            if (draft.Quantity < 1)
                errors.Add(new OrderDraftValidationError { Message = "Quantity must be at least 1" });
            if (draft.Price <= 0)
                errors.Add(new OrderDraftValidationError { Message = "Price must be above 0" });
            if (draft.Price2 <= 0)
                errors.Add(new OrderDraftValidationError { Message = "Price2 must be above 0" });
            return errors;
        }
    }
}

namespace GF.Api.Orders.Drafts
{
    public class OrderDraft
    {
        public int AccountID { get; set; }
        public int ContractID { get; set; }
        public OrderSide Side { get; set; }
        public OrderType Type { get; set; }
        public int Quantity { get; set; }
        public OrderFlags Flags { get; set; }
        public double? Price { get; set; }
        public double? Price2 { get; set; }
        public string Comments { get; set; }
    }

    public class ModifyOrderDraft : OrderDraft
    {
        public OrderID OrderID { get; set; }
    }

    public abstract class DraftBuilder<TBuilder, TDraft>
        where TBuilder : DraftBuilder<TBuilder, TDraft>
        where TDraft : OrderDraft, new()
    {
        protected readonly TDraft m_draft = new TDraft();

        public TBuilder WithAccountID(int id) => With(x => x.AccountID = id);
        public TBuilder WithContractID(int id) => With(x => x.ContractID = id);
        public TBuilder WithSide(OrderSide side) => With(x => x.Side = side);
        public TBuilder WithOrderType(OrderType type) => With(x => x.Type = type);
        public TBuilder WithQuantity(int quantity) => With(x => x.Quantity = quantity);
        public TBuilder WithFlags(OrderFlags flags) => With(x => x.Flags = flags);
        public TBuilder WithPrice(double price) => With(x => x.Price = price);
        public TBuilder WithPrice2(double price) => With(x => x.Price2 = price);
        public TBuilder WithComments(string comments) => With(x => x.Comments = comments);

        protected TBuilder With(Action<TDraft> set)
        {
            set(m_draft);
            return (TBuilder)this;
        }

        public TDraft Build()
        {
            var type = m_draft.Type;
            // Stand-in rule: immediate and fill-or-kill orders are taken only at market or limit.
            if ((m_draft.Flags == OrderFlags.ImmediateOrCancel || m_draft.Flags == OrderFlags.FillOrKill) &&
                type != OrderType.Market && type != OrderType.Limit)
                throw new ArgumentException($"{m_draft.Flags} is not allowed for a {type} order", "Flags");
            var needsPrice = type == OrderType.Limit || type == OrderType.Stop || type == OrderType.TrailingStop || type == OrderType.StopLimit;
            if (needsPrice && m_draft.Price == null || type == OrderType.StopLimit && m_draft.Price2 == null)
                throw new ArgumentException($"A {type} order needs its prices", "Price");
            return m_draft;
        }
    }

    public class OrderDraftBuilder : DraftBuilder<OrderDraftBuilder, OrderDraft>
    {
    }

    public class ModifyOrderDraftBuilder : DraftBuilder<ModifyOrderDraftBuilder, ModifyOrderDraft>
    {
        public ModifyOrderDraftBuilder FromOrder(IOrder order)
        {
            m_draft.OrderID = order.ID;
            return WithAccountID(order.Account.ID).WithContractID(order.Contract.ID).WithSide(order.Side)
                   .WithOrderType(order.Type).WithQuantity(order.Quantity).WithFlags(order.Flags)
                   .WithComments(order.Comments).With(x => { x.Price = order.Price; x.Price2 = order.Price2; });
        }
    }
}
