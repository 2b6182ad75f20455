// Stand-in for the 32feet.NET Bluetooth library, which NuGet does not serve here.
// src/DeviceSetting.cs imports this namespace but uses nothing from it, so the namespace alone
// is declared.
namespace InTheHand.Net.Sockets
{
}
