/*
 * Declares converter contracts: an async one from a model to any output type, and a synchronous
 * one yielding control update data.
 */
using TalleRia.Models.ClientContentModels;
using System.Threading.Tasks;

namespace TalleRia.PresentationResponseConverters {
	public interface IModelElementConverter<Tin, TOut> {
		Task<TOut> ConvertAsync(Tin presentationModel);
	}

	public interface IControlUpdateResponseConverter<Tin> {
		ControlDataBaseClientModel ConvertUpdateModel(Tin updModel);
	}
}
