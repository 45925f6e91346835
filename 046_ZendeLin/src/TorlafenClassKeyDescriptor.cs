using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
    // Descriptors are defined in file TorlafenClassBase.cs
}
