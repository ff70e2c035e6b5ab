// Stand-in for InsERT nexo PRO's Sfera SDK (not the real library): the Mox layer - products,
// business objects and their validation - as far as the importer calls it. Own code written from
// the importer's calls; the data lives in memory (see Sfera.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using InsERT.Mox.Validation;

namespace InsERT.Mox.Product
{
    public enum ProductId
    {
        Subiekt,
        Rewizor,
        Rachmistrz
    }
}

namespace InsERT.Mox.Validation
{
    public interface IDataError
    {
    }

    /// <summary>
    /// Errors of one entity: Errors concern the whole entity, MemberErrors are keyed by the
    /// message and list the names of the fields it concerns.
    /// </summary>
    public interface ITypedDataErrorInfo
    {
        IEnumerable<IDataError> Errors { get; }
        ILookup<string, string> MemberErrors { get; }
    }
}

namespace InsERT.Mox.BusinessObjects
{
    public interface IBusinessObject
    {
        IEnumerable<ITypedDataErrorInfo> InvalidData { get; }
    }

    public interface IGetUnitOfWork
    {
        UnitOfWork UnitOfWork { get; }
    }

    /// <summary>
    /// The business objects that are saved together; in the stand-in each object is its own
    /// unit of work.
    /// </summary>
    public class UnitOfWork
    {
        private readonly List<object> uczestnicy = new List<object>();

        public UnitOfWork(params object[] uczestnicy)
        {
            this.uczestnicy.AddRange(uczestnicy);
        }

        public IEnumerable Participants
        {
            get { return uczestnicy; }
        }
    }
}

namespace InsERT.Mox.ObiektyBiznesowe
{
    public interface IObiektBiznesowy : IDisposable
    {
        bool Zapisz();
        bool Usun();
        void WycofajZmiany();
        bool Zmodyfikowany { get; }
    }

    public interface IObiektBiznesowy<TEncja> : IObiektBiznesowy
    {
        TEncja Dane { get; }
    }

    /// <summary>
    /// The stored entries of one kind, as a manager's Dane gives them.
    /// </summary>
    public interface IDaneEncji<TEncja>
    {
        IEnumerable<TEncja> Wszystkie();
    }
}
