/*
 * Options type holding one settable LoginPath string, which is null until assigned.
 */
namespace ZalvaLix
{
   public  class AlfaAutnenticationOptions
    {
        public string LoginPath { get; set;} 
    }
}
