/*
 * Extension methods that translate between GF API values and eSignal trading types, used by the
 * controllers when building records and order drafts. Currency, symbol type, order side, state and
 * time-in-force each have a converter, and side and time-in-force also convert back for outgoing
 * orders. ToESignalOrder combines the converters into a full order record, adding prices by order
 * type and leg arrays for compound orders. Unmapped values throw, some as the trading Exception
 * and some as DataValidationException, so a caller catching one type does not catch the other.
 */
using System.Collections.Generic;
using GF.Api.Contracts;
using GF.Api.Orders;
using InteractiveData.eSignalDesktop.Trading;
using InteractiveData.eSignalDesktop.Trading.Exceptions;

namespace eSignal.Desktop.Trading.WelveNia
{
    internal static class Hepler
    {
        public static InteractiveData.eSignalDesktop.Trading.Currency eSignalCurrency(this GF.Api.Currencies.ICurrency currency)
        {
	        // IsDefault is checked before the name, so a default currency maps to USD whatever its
	        // Name is. USD has no case below, so a non-default currency named USD throws.
	        if (currency.IsDefault)
		        return InteractiveData.eSignalDesktop.Trading.Currency.USD;
            // The match is exact and case-sensitive: "eur" is not "EUR" and falls to the throw.
            switch (currency.Name)
            {
                case "EUR":
                    return InteractiveData.eSignalDesktop.Trading.Currency.EUR;
                case "GBP":
                    return InteractiveData.eSignalDesktop.Trading.Currency.GBP;
                case "INR":
                    return InteractiveData.eSignalDesktop.Trading.Currency.INR;
                case "JPY":
                    return InteractiveData.eSignalDesktop.Trading.Currency.JPY;
                case "ZAR":
                    return InteractiveData.eSignalDesktop.Trading.Currency.ZAR;
                case "BRL":
                    return InteractiveData.eSignalDesktop.Trading.Currency.BRL;
                case "RUB":
                    return InteractiveData.eSignalDesktop.Trading.Currency.RUB;
                default:
                    throw new InteractiveData.eSignalDesktop.Trading.Exceptions.Exception("Unsupported currency: " + currency.Name);
            }
        }

        /// <summary>
        /// IsOption counts only when IsFuture is also true. A future that is also an option gives
        /// Option, a future alone gives Future, and anything else, including an option that is not
        /// a future, gives Stock.
        /// </summary>
        public static SymbolType eSignalSymbolType(this IContract contract)
        {
            if (contract.IsFuture)
            {
                if (contract.IsOption)
                    return SymbolType.Option;
                else
                    return SymbolType.Future;
            }
            return SymbolType.Stock;
        }

        /// <summary>
        /// Delegates to the OrderSide overload, so both share its mapping and its exception.
        /// </summary>
        public static OrderAction eSignalOrderAction(this IOrder order)
        { return order.Side.eSignalOrderAction(); }

        /// <summary>
        /// The four sides map one to one; any other value throws DataValidationException.
        /// </summary>
        public static OrderAction eSignalOrderAction(this GF.Api.Values.Orders.OrderSide side)
        {
            switch (side)
            {
                case GF.Api.Values.Orders.OrderSide.Buy:
                    return OrderAction.Buy;
                case GF.Api.Values.Orders.OrderSide.Sell:
                    return OrderAction.Sell;
                case GF.Api.Values.Orders.OrderSide.SellShort:
                    return OrderAction.SellShort;
                case GF.Api.Values.Orders.OrderSide.BuyCover:
                    return OrderAction.BuyCover;
                default:
                    throw new DataValidationException("Unsupported order action");
            }
        }

        /// <summary>
        /// Several GF states collapse into one eSignal state: Sent, Accepted, Held and Suspended
        /// all read as Submitted, and None, Rejected and Unknown read as PendingChange. Working
        /// maps to PartFilled whatever the filled quantity.
        /// </summary>
        public static OrderState eSignalOrderState(this IOrder order)
        {
            switch (order.CurrentState)
            {
                case GF.Api.Values.Orders.OrderState.Sent:
                case GF.Api.Values.Orders.OrderState.Accepted:
                case GF.Api.Values.Orders.OrderState.Held:
                case GF.Api.Values.Orders.OrderState.Suspended:
                    return OrderState.Submitted;

                case GF.Api.Values.Orders.OrderState.Working:
                    return OrderState.PartFilled;

                case GF.Api.Values.Orders.OrderState.None:
                case GF.Api.Values.Orders.OrderState.Rejected:
                case GF.Api.Values.Orders.OrderState.Unknown:
                    return OrderState.PendingChange;

                case GF.Api.Values.Orders.OrderState.Cancelled:
                    return OrderState.Cancelled;

                case GF.Api.Values.Orders.OrderState.Completed:
                    return OrderState.Filled;

                default:
                    throw new DataValidationException("Unsupported order state");
            }
        }

        /// <summary>
        /// Inverse of eSignalOrderAction for outgoing drafts; an action outside the four throws the
        /// trading Exception.
        /// </summary>
        public static GF.Api.Values.Orders.OrderSide GfApiOrderSide(this OrderData order)
        {
            switch (order.Action)
            {
                case OrderAction.Buy:
                    return GF.Api.Values.Orders.OrderSide.Buy;
                case OrderAction.BuyCover:
                    return GF.Api.Values.Orders.OrderSide.BuyCover;
                case OrderAction.Sell:
                    return GF.Api.Values.Orders.OrderSide.Sell;
                case OrderAction.SellShort:
                    return GF.Api.Values.Orders.OrderSide.SellShort;
                default:
                    throw new InteractiveData.eSignalDesktop.Trading.Exceptions.Exception("Unsupported order action");
            }
        }

        /// <summary>
        /// Exactly these four flag values map; any other throws, and so does ToESignalOrder for an
        /// order carrying it.
        /// </summary>
        public static OrderExpiry toESignalOrderExpiry(this GF.Api.Values.Orders.OrderFlags flags)
        {
            switch (flags)
            {
                case GF.Api.Values.Orders.OrderFlags.Normal:
                    return OrderExpiry.DAY;
                case GF.Api.Values.Orders.OrderFlags.GoodTillCancel:
                    return OrderExpiry.GTC;
                case GF.Api.Values.Orders.OrderFlags.FillOrKill:
                    return OrderExpiry.FOK120;
                case GF.Api.Values.Orders.OrderFlags.ImmediateOrCancel:
                    return OrderExpiry.IOC;
                default:
                    throw new InteractiveData.eSignalDesktop.Trading.Exceptions.Exception("Unsupported TiF");
            }
        }

        /// <summary>
        /// Mirror of toESignalOrderExpiry, so DAY becomes Normal and Normal reads back as DAY; an
        /// expiry outside the four throws.
        /// </summary>
        public static GF.Api.Values.Orders.OrderFlags toGfOrderFlags(this OrderExpiry expiry)
        {
            switch (expiry)
            {
                case OrderExpiry.DAY:
                    return GF.Api.Values.Orders.OrderFlags.Normal;
                case OrderExpiry.GTC:
                    return GF.Api.Values.Orders.OrderFlags.GoodTillCancel;
                case OrderExpiry.FOK120:
                    return GF.Api.Values.Orders.OrderFlags.FillOrKill;
                case OrderExpiry.IOC:
                    return GF.Api.Values.Orders.OrderFlags.ImmediateOrCancel;
                default:
                    throw new InteractiveData.eSignalDesktop.Trading.Exceptions.Exception("Unsupported TiF");
            }
        }

        /// <summary>
        /// Builds a GFPlugin.OrderData from a GF order, keyed by the numeric order ID as text.
        /// State is the collapsed eSignal state while StateText keeps the GF name, so a rejected
        /// order shows PendingChange with StateText "Rejected". If any converter throws, the whole
        /// conversion throws.
        /// </summary>
        public static OrderData ToESignalOrder(this IOrder gfOrder)
        {
            var esignalOrder = new GFPlugin.OrderData(gfOrder.ID.Value.ToString(), gfOrder.Contract.Symbol)
                               {
                                   Account = gfOrder.Account.Spec,
                                   Action = gfOrder.eSignalOrderAction(),
                                   Type = new InteractiveData.eSignalDesktop.Trading.OrderType(gfOrder.Type),
                                   State = gfOrder.eSignalOrderState(),
                                   StateText = gfOrder.CurrentState.ToString(),
                                   TotalQuantity = gfOrder.Quantity,
                                   FilledQuantity = gfOrder.Fills.TotalQuantity,
                                   AveragePrice = gfOrder.Fills.AvgPrice,
                                   Expiry = gfOrder.Flags.toESignalOrderExpiry(),
                                   Time = gfOrder.Timestamp
                               };

            // Prices are placed by order type. Limit and FutureSpreadMarket put Price into
            // LimitPrice, and Stop and TrailingStop put it into StopPrice. StopLimit and
            // CompoundSpreadCreationOrder read Price as the stop and Price2 as the limit, the same
            // layout PlaceOrderAsync writes. Other types get no price.
            switch (gfOrder.Type)
            {
                case GF.Api.Values.Orders.OrderType.Limit:
                    esignalOrder.LimitPrice = gfOrder.Price;
                    break;
                case GF.Api.Values.Orders.OrderType.Stop:
                    esignalOrder.StopPrice = gfOrder.Price;
                    break;
                case GF.Api.Values.Orders.OrderType.StopLimit:
                case GF.Api.Values.Orders.OrderType.CompoundSpreadCreationOrder:
                    esignalOrder.StopPrice = gfOrder.Price;
                    esignalOrder.LimitPrice = gfOrder.Price2;
                    break;
                case GF.Api.Values.Orders.OrderType.FutureSpreadMarket:
                    esignalOrder.LimitPrice = gfOrder.Price;
                    break;
                case GF.Api.Values.Orders.OrderType.TrailingStop:
                    esignalOrder.StopPrice = gfOrder.Price;
                    break;
            }

            // The null-conditional chain yields null when there is no compound or no legs, and
            // comparing null with 0 is false, so only orders with at least one leg get leg arrays.
            if (gfOrder.CustomCompound?.Legs?.Count > 0)
            {
                var symbols = new List<string>();
                var quantities = new List<int>();
                var actions = new List<OrderAction>();
                foreach (var leg in gfOrder.CustomCompound.Legs)
                {
                    symbols.Add(leg.Contract.Symbol);
                    quantities.Add(leg.Quantity);
                    actions.Add(leg.Side.eSignalOrderAction());
                }
                // The three arrays are filled in one loop, so index i in each describes the same
                // leg.
                esignalOrder.LegSymbols = symbols.ToArray();
                esignalOrder.LegQuantities = quantities.ToArray();
                esignalOrder.LegActions = actions.ToArray();
            }

            return esignalOrder;
        }
    }
}
