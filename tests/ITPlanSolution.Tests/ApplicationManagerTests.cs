/*
 * Registers a throwaway Application class with Products and Processes reference arrays and a
 * Product class. It then creates two temporary applications and one product, moves the product
 * from the first to the second, and reads both Products arrays back through the context to check
 * the move.
 */
using AlfaCore;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// Moving a product from one application to another moves it between their Products.
    /// </summary>
    public class ApplicationManagerTests
    {
        [Fact]
        public void MoveProductMovesItBetweenTheProductsOfTheApplications()
        {
            AlfaModelSource ms = new AlfaModelSource(true);
            // The class ids 3001 and 3002 are the class parts of the references the temporary
            // instances receive.
            AlfaClass appClass = new AlfaClass("Application", 3001);
            appClass.AddProperty(new AlfaProperty("Products", AlfaValueType.ReferenceArray, false));
            appClass.AddProperty(new AlfaProperty("Processes", AlfaValueType.ReferenceArray, false));
            appClass.CreateGlobalProperties();
            AlfaClass productClass = new AlfaClass("Product", 3002);
            productClass.CreateGlobalProperties();
            ms.Classes.Add(appClass);
            ms.Classes.Add(productClass);
            // Both classes are added to the model source's class list and also hashed in its
            // source manager before any instance is created.
            ms.SourceManager.AddClassInHash(appClass);
            ms.SourceManager.AddClassInHash(productClass);
            AlfaInstance from = ms.CreateTmpInstance(appClass);
            AlfaInstance to = ms.CreateTmpInstance(appClass);
            AlfaInstance product = ms.CreateTmpInstance(productClass);
            // Only the source application lists the product before the move; the target's Products
            // starts unset.
            from.PutValue("Products", new AlfaRefArray { product.Reference });

            ApplicationManager.MoveProduct(ms.Context, from, to, product);

            // Reading through the context by reference, rather than from the instance objects,
            // checks what the move actually stored.
            Assert.Empty(ms.Context.GetRefArrayValue(from.Reference, "Products").ToBaseArray());
            // The target must hold exactly one entry, and it must equal the moved product's
            // reference.
            Assert.Equal(product.Reference, Assert.Single(ms.Context.GetRefArrayValue(to.Reference, "Products").ToBaseArray()));
        }
    }
}
