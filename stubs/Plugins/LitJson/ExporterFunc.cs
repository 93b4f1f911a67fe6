// Stand-in for LitJson's ExporterFunc<T>: a custom writer for values of type T.
namespace LitJson
{
	public delegate void ExporterFunc<T>(T obj, JsonWriter writer);
}
