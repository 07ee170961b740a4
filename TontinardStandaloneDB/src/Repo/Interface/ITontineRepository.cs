/*
 * Declares the operations on a customer's tontines and the records under them: participants per
 * tontine, rounds per tontine and cashflows per round, plus totals and summary views.
 */
using System;
using System.Collections.Generic;
using TontinardDtos;

namespace TontinardStandaloneDB.Repo.Interface
{
    public interface ITontineRepository
    {
        //Tontine
        bool ExistsTontineTransaction(int TontineId);
        /// <summary>
        /// Frequencies appear here as well as on IAdministrationRepository; these and the tontine
        /// types come from tables that MyDbContextSeeder fills on first start.
        /// </summary>
        List<Frequency> GetFrequencies();
        List<TontineType> GetTontineTypes();
        List<Tontine> GetTontines(int CustomerId);
        Tontine GetTontineById(int TontineId);
        Boolean IsStandartTontine(int TontineId);
        void CreateTontine(Tontine inTontine);
        void UpdateTontine(Tontine inTontine);
        void DeleteTontine(int inTontineId);
        /// <summary>
        /// The three totals are keyed by tontine id and returned as Decimal, while
        /// TontinardSQLiteDBContext stores participant and round cashflow amounts as double.
        /// </summary>
        Decimal GetTontineSoldAmount(int TontineId); 
        Decimal GetTontineSoldOfInterestAmount(int TontineId);
        Decimal GetTontineSoldOfSanctionPay(int TontineId);
        
        //TontineParticipant
        List<TontineParticipant> GetTontineParticipants(int TontineId);
        void CreateTontineParticipant(TontineParticipant inTontineParticipant);
        void DeleteTontineParticipant(int TontineParticipantId);
        void UpdateTontineParticipant(TontineParticipant inTontineParticipant);

        //TontineRound
        List<TontineRound> GetTontineRounds(int TontineId);
        TontineRound GetTontineRoundById(int TontineRoundId);
        void CreateTontineRound(TontineRound inTontineRound);
        void DeleteTontineRound(int inTontineRoundId);
        void UpdateTontineRound(TontineRound inTontineRound);

        //TontineRoundCashflow
        List<TontineRoundCashflow> GetTontineRoundCashflows(int TontineRoundId);
        void CreateTontineRoundCashflow(TontineRoundCashflow inTontineRoundCashflow);
        void DeleteTontineRoundCashflow(int inTontineRoundCashflowId);

        //Views
        List<TontineRoundParticipantView> GetTontineRoundParticipantView(int TontineRoundId);
        List<TontineCashflowRoundsView> GetTontineCashflowRoundsView(int TontineId);
        List<TontineWinnersView> GetTontineWinnersView(int TontineId);
        /// <summary>
        /// Takes a list of round participant views, of the kind GetTontineRoundParticipantView
        /// returns, rather than a round id.
        /// </summary>
        void CloseTontineRound(List<TontineRoundParticipantView> setTontineRoundParticipantView);
    }
}
