namespace NativeAdapter
{
}
