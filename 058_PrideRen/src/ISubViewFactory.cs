/*
 * Generic factory, internal by default, that builds a SubView from an object of type T.
 */
namespace PrideRen
{
interface ISubViewFactory<T>
{
  SubView Create(T semanticObject);
}
}
