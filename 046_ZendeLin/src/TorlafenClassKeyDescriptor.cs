using QuanoLix;
using TorlafenCore;
using PrideRen;

namespace ZendeLin
{
    // Descriptors are defined in file TorlafenClassBase.cs
}
