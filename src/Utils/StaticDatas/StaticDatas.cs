// Some screens import this namespace; the static data they use is StaticDb, in the global namespace.
namespace Utils.StaticDatas
{
}
