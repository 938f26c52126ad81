/*
 * Immutable records for one trade date's exchange data: a quote row for each option contract, and
 * an at-the-money implied volatility for each underlying.
 */
#nullable enable

using System;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>
/// ImpliedVol and Delta are nullable, so a contract row can be recorded without either value.
/// </summary>
public sealed record TsetmcDailyContract(
    DateOnly TradeDate,
    string Symbol,
    string UnderlyingInsCode,
    bool IsCall,
    decimal Strike,
    DateOnly ExpiryDate,
    decimal BestBid,
    decimal BestAsk,
    decimal LastPrice,
    decimal ClosingPrice,
    decimal OpenInterest,
    decimal Volume,
    decimal UnderlyingPrice,
    decimal? ImpliedVol,
    decimal? Delta,
    DateTime ObservedAtUtc);

/// <summary>
/// AtmIv is stored with the Strike and Expiry it was read from.
/// </summary>
public sealed record TsetmcDailyUnderlyingIv(
    DateOnly TradeDate,
    string UnderlyingInsCode,
    string UnderlyingName,
    decimal AtmIv,
    DateOnly Expiry,
    decimal Strike,
    decimal UnderlyingPrice,
    DateTime ObservedAtUtc);
