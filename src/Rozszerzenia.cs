/*
 * Collects validation errors of business objects into one static string that getBledy returns. The
 * IObiektBiznesowy overload writes its own errors first and then those of every other business
 * object in its unit of work. Text accumulates across calls because nothing here resets it.
 */
using System.Linq;
using InsERT.Mox.BusinessObjects;
using InsERT.Mox.ObiektyBiznesowe;

namespace Nexo_Import_Kontrahentow_XLS
{
	public static class Rozszerzenia
	{
		public static string bledy;
		internal static void WypiszBledy(this IObiektBiznesowy obiektBiznesowy)
		{
			((IBusinessObject)obiektBiznesowy).WypiszBledy();
			foreach (IBusinessObject obiektBiznesowyZBledami in ((IGetUnitOfWork)obiektBiznesowy).UnitOfWork.Participants.OfType<IBusinessObject>().Where((IBusinessObject bo) => bo != obiektBiznesowy))
			{
				obiektBiznesowyZBledami.WypiszBledy();
			}
		}

		internal static void WypiszBledy(this IBusinessObject obiektBiznesowy)
		{
			if (obiektBiznesowy != null)
			{
				foreach (InsERT.Mox.Validation.ITypedDataErrorInfo encjaZBledami in obiektBiznesowy.InvalidData)
				{
					foreach (InsERT.Mox.Validation.IDataError error in encjaZBledami.Errors)
					{
						bledy += error.ToString();
						// Each error is followed by its entity's type name, with no separator
						// before the next error.
						bledy = bledy + " na encjach:" + encjaZBledami.GetType().Name;
					}
					foreach (var memberError in encjaZBledami.MemberErrors)
					{
						bledy += memberError.Key.ToString();
						bledy += "\nNa polach: ";
						bledy += string.Join(", ", memberError.Select(b => encjaZBledami.GetType().Name + ": " + b));
					}
				}
			}
		}
		internal static string getBledy()
		{
			return bledy;
		}
	}
}
