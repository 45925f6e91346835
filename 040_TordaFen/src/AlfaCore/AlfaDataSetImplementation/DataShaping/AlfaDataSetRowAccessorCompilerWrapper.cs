/*
 * Supplies DevExtreme's data-shaping code with custom member accessors for AlfaDataSet rows, so
 * the library's expressions read typed cell values and reference images instead of the raw row
 * object. A static singleton registers its Compile method with DevExtreme's
 * CustomAccessorCompilers. It routes each request to the AlfaDataSetRowDataAccessorCompilerImpl
 * stored for the current async flow, which a caller installs with SetCompilerData and removes with
 * ClearCompilerData. The implementation resolves the accessor text as a column id and switches on
 * that column's AlfaValueType. It builds an expression that reads row.Values[index], tests
 * Defined() and yields a nullable primitive or a possibly lowercased string. GetData does the same
 * lookup eagerly for one row and returns a boxed value.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Linq;
using System.Linq.Expressions;
using QuanoLix;
using QuanoLix.Exceptions;

namespace AlfaCore.AlfaDataSetImplementation.DataShaping
{
    public class AlfaDataSetRowAccessorCompilerWrapper
    {
        /// <summary>
        /// Held in an AsyncLocal so that concurrent requests each see only the compiler data set on
        /// their own async flow, while continuations of that flow still see it.
        /// </summary>
        static private readonly AsyncLocal<AlfaDataSetRowDataAccessorCompilerImpl> _compilerImpl=new(); 
        /// <summary>
        /// Assigned by a field initializer, so it already exists when the static constructor body
        /// below registers the callback that uses it.
        /// </summary>
        static private AlfaDataSetRowAccessorCompilerWrapper _instance=new();
        private AlfaDataSetRowAccessorCompilerWrapper()
        {
        }

        public static AlfaDataSetRowAccessorCompilerWrapper Instance => _instance;
        /// <summary>
        /// Runs once, on first use of the type, for example the first read of Instance. From then
        /// on, DevExtreme routes every accessor compilation through this class for the whole
        /// process.
        /// </summary>
        static AlfaDataSetRowAccessorCompilerWrapper()
        {
            DevExtreme.AspNet.Data.Helpers.CustomAccessorCompilers.Register((Expression expr, string accessor) => {
                return _instance.Compile(expr, accessor);
            });
        }

        /// <summary>
        /// Must be called before DevExtreme compiles accessors for this data set. Each call
        /// replaces the previous compiler data for the current async flow with a fresh
        /// implementation, so its lazily resolved reflection handles are built again.
        /// </summary>
        public void SetCompilerData(AlfaModelSource ms, AlfaDataSet ds, bool bStringToLower, DataShapingBooleanConfiguration booleanConfig)
        {
            _compilerImpl.Value = new AlfaDataSetRowDataAccessorCompilerImpl(ds, ms, bStringToLower, booleanConfig);
        }

        /// <summary>
        /// Pair with SetCompilerData when shaping is done. Afterwards, Compile returns null for
        /// this flow, so no custom accessor is supplied.
        /// </summary>
        public void ClearCompilerData()
        {
            _compilerImpl.Value = null;
        }

        /// <summary>
        /// A null result here means no custom accessor is available, either because nothing was
        /// installed for this flow or because the implementation itself declined.
        /// </summary>
        private Expression Compile(Expression expr, string accessorText)
        {
            var cmpImpl = _compilerImpl.Value;
            if (cmpImpl == null)
                return null;
            return cmpImpl.Compile(expr, accessorText);
        }
    }

    /// <summary>
    /// Holds one data set, its model source and the string and boolean presentation settings, and
    /// translates column ids into value-reading logic. Compile produces expression trees for the
    /// library, and GetData reads a single row directly.
    /// </summary>
    internal class AlfaDataSetRowDataAccessorCompilerImpl
    {
        private readonly AlfaDataSet _ds;
        private readonly AlfaModelSource _ms;
        private readonly bool _bStringToLower;
        private readonly bool _useBoolStrings;
        private string _boolStringTrue = string.Empty;
        private string _boolStringFalse = string.Empty;

        /// <summary>
        /// The reflection handles below are resolved on first use and then reused by every
        /// expression this instance builds. The indexer lookup takes the first "Item" property
        /// typed AlfaValue, and First throws if AlfaValArray has none.
        /// </summary>
        readonly Lazy<PropertyInfo> _alfaValuesArrayIndexerPropertyInfo = new(()=>
                typeof(AlfaValArray).GetProperties().Where(prp => prp.Name == "Item" && prp.PropertyType == typeof(AlfaValue)).First());

        readonly Lazy<MethodInfo> _getObjectImagesAsStringMethodInfo = new(()=>
                typeof(DataLoadingUtilities).GetMethod("GetObjectImagesAsString"));

        readonly Lazy<MethodInfo> _getRefImageMethodInfo = new(()=>
                typeof(AlfaModelSource).GetMethod("GetRefImage", new Type[] { typeof(AlfaReference) }));
        readonly Lazy<MethodInfo> _getRefImageArrayMethodInfo = new(()=>
                typeof(AlfaModelSource).GetMethod("GetRefImages"));

        readonly Lazy<MethodInfo> _toLowerMethodInfo = new(()=>typeof(string).GetMethod("ToLower", Type.EmptyTypes));
        readonly Lazy<MethodInfo> _alfaReferenceNulOrEmptyMethodInfo = new(()=>typeof(AlfaReference).GetMethod("IsNullOrEmpty", BindingFlags.Static | BindingFlags.Public, new Type[] { typeof(AlfaReference) }));
        readonly Lazy<MethodInfo> _alfaValueToTranslatedStringMethodInfo = new(()=>typeof(AlfaValue).GetMethod("ToTranslatedString"));
        readonly Lazy<MethodInfo> _stringIsNullOrEmptyMethodInfo = new(()=> typeof(string).GetMethod("IsNullOrEmpty", BindingFlags.Static));
        readonly Lazy<MethodInfo> _alfaValueDefinedMethodInfo = new(()=>typeof(AlfaValue).GetMethod("Defined"));
        readonly Lazy<MethodInfo> _alfaStrArrayToTextMethodInfo = new(()=> typeof(AlfaStrArray).GetMethod("ToText", Array.Empty<Type>()));

        public AlfaDataSetRowDataAccessorCompilerImpl(AlfaDataSet ds, AlfaModelSource ms, bool bStringToLower, DataShapingBooleanConfiguration booleanConfig)
        {
            _ds = ds;
            _ms = ms;
            _bStringToLower = bStringToLower;
            // With CompareAsBoolean, booleans compile to bool?. Otherwise they compile to the
            // configured presentation strings, which are lowercased up front when string
            // lowercasing is on, so a presentation of "Yes" is compared as "yes".
            if (booleanConfig.CompareAsBoolean)
            {
                _useBoolStrings = false;
                return;
            }
            _useBoolStrings = true;
            _boolStringFalse = bStringToLower ? booleanConfig.BooleanFalsePresentation.ToLower() : booleanConfig.BooleanFalsePresentation;
            _boolStringTrue = bStringToLower ? booleanConfig.BooleanTruePresentation.ToLower() :booleanConfig.BooleanTruePresentation;
        }

        /// <summary>
        /// Eager counterpart of Compile: it returns the value itself for one row rather than an
        /// expression. Types not listed below, including String and Text, return null here.
        /// </summary>
        public object GetData(AlfaDataSetRow row, string fieldName)
        {
            var dsInfo = _ds.Info;
            if (dsInfo == null)
                return null;
            // "c_object" is a pseudo-column that stands for the row's own reference. It is
            // rendered as that reference's image text, or as "" when the reference is null or
            // empty.
            if(fieldName == "c_object")
                return AlfaReference.IsNullOrEmpty(row.Reference) ? string.Empty : _ms.GetRefImage(row.Reference).Image;
            var colInfo = dsInfo.FindColumnById(fieldName);
            // A column that has child columns is not a value column, so it yields null in the same
            // way as an unknown id.
            if (colInfo == null || colInfo.Columns.Count > 0)
                return null;
            var fldIndex = colInfo.ColIndex;
            // The index is checked against this row's own value count, so a short row yields null
            // instead of throwing.
            if (fldIndex < 0 || fldIndex >= row.Values.Count)
                return null;

            var valType = _ds.ValueTypes[fldIndex];
            var fldVal = row[fldIndex];
            switch (valType)
            {
                case AlfaValueType.Boolean:
                        return ((AlfaBoolValue)fldVal).Datum;
                case AlfaValueType.DateTime:
                case AlfaValueType.Date:
                case AlfaValueType.Time:
                    {
                        return ((AlfaDateTimeValue)fldVal).Datum;
                    }
                case AlfaValueType.Integer:
                    return ((AlfaIntValue)fldVal).Datum;
                case AlfaValueType.Decimal:
                    return ((AlfaRealValue)fldVal).Datum;
                case AlfaValueType.Reference:
                    {
                        // An undefined reference renders as "" rather than null, so string
                        // comparisons still work on it.
                        if (!fldVal.Defined())
                            return string.Empty;
                        var fldRef = ((AlfaRefValue)fldVal).Datum;
                        var fldRefImg = _ms.GetRefImage(fldRef);
                        return _bStringToLower ? fldRefImg.Image.ToLower() : fldRefImg.Image;
                    }
                case AlfaValueType.ReferenceArray:
                    {
                        if (!fldVal.Defined())
                            return string.Empty;
                        var fldRefArray = ((AlfaRefCValue)fldVal).Datum;
                        var fldRefImgArray = _ms.GetRefImages(fldRefArray, " ");
                        // Empty images are dropped before joining. For example, images "A", "" and
                        // "B" give "A\r\nB".
                        var fldImgs = string.Join("\r\n", (from img in fldRefImgArray select img.Image).Where(str => !string.IsNullOrEmpty(str)));
                        return _bStringToLower ? fldImgs.ToLower() : fldImgs;
                    }
                case AlfaValueType.File:
                    {
                        var fldImg = ((AlfaRefImageValue)fldVal).Datum.Image;
                        return _bStringToLower ? fldImg.ToLower() : fldImg;
                    }
                case AlfaValueType.RefImageArray:
                    {
                        var fldImgs = ((AlfaRefImageArrayValue)fldVal).Datum;
                        var fldData = string.Join("\r\n", (from img in fldImgs select img.Image).Where(img => !string.IsNullOrEmpty(img)));
                        return _bStringToLower ? fldData.ToLower() : fldData;
                    }
                case AlfaValueType.Email:
                    {
                        var email = ((AlfaEmailValue)fldVal).Datum;
                        return _bStringToLower ? email.ToLower() : email;
                    }
                case AlfaValueType.AE:
                    {
                        var str = fldVal.ToTranslatedString();
                        return _bStringToLower?str.ToLower():str;
                    }
                case AlfaValueType.Enum:
                    {
                        var str = fldVal.ToTranslatedString();
                        return _bStringToLower ? str.ToLower() : str;
                    }

                default:
                    return null;
            }
        }

        public static string DoTrace(string toTrace)
        {
            return toTrace;
        }
        static Expression NullAccessor => Expression.Constant(null);

        /// <summary>
        /// The target expression stands for the row. Unknown or parent columns return a real null
        /// (no accessor), while missing data-set info or an out-of-range index return a null
        /// constant expression, so the accessor evaluates to null.
        /// </summary>
        public Expression Compile(Expression target, string accessorText)
        {
            var dsInfo = _ds.Info;
            if (dsInfo == null)
                return NullAccessor;
            if (accessorText == "c_object")
                return GetObjectImageExpression(target);
            var colInfo = dsInfo.FindColumnById(accessorText);
            if (colInfo == null || colInfo.Columns.Count > 0)
                return null;

            // Bounds are checked against the type list, not against any row. A row with fewer
            // values than ValueTypes has entries therefore fails when the compiled indexer runs.
            if (_ds.ValueTypes == null)
                return NullAccessor;
            var fldIndex = colInfo.ColIndex;
            if (fldIndex < 0 || fldIndex >= _ds.ValueTypes.Length)
                return NullAccessor;
            var valType = _ds.ValueTypes[fldIndex];
            // Every branch below reuses this row.Values[fldIndex] expression, and each one guards
            // it with Defined() before reading Datum.
            var rowVal = GetRowValueAccessorExpr(target, fldIndex);

            switch (valType)
            {
                case AlfaValueType.Boolean:
                    if (!_useBoolStrings)
                        return GetDatumAccessExpressionWithNullableWrapper(rowVal, typeof(AlfaBoolValue), typeof(bool?));
                    var boolIsDefined = GetDefinedExpression(rowVal);
                    var boolDatum = GetDatumAccessExpression(rowVal, typeof(AlfaBoolValue));
                    var boolFalse = Expression.Constant(_boolStringFalse);
                    var boolTrue = Expression.Constant(_boolStringTrue);
                    var boolStringValue = Expression.Constant(string.Empty);
                    // Builds Defined ? (Datum ? trueString : falseString) : "". With presentations
                    // "yes" and "no", an undefined cell yields "", and a defined true yields
                    // "yes".
                    var boolExpr = Expression.Condition(boolDatum, boolTrue, boolFalse);
                    return Expression.Condition(boolIsDefined, boolExpr, boolStringValue);
                case AlfaValueType.DateTime:
                case AlfaValueType.Date:
                case AlfaValueType.Time:
                    return GetDatumAccessExpressionWithNullableWrapper(rowVal, typeof(AlfaDateTimeValue), typeof(DateTime?));
                case AlfaValueType.Integer:
                    return GetDatumAccessExpressionWithNullableWrapper(rowVal, typeof(AlfaIntValue), typeof(int?));
                case AlfaValueType.Decimal:
                    return GetDatumAccessExpressionWithNullableWrapper(rowVal, typeof(AlfaRealValue), typeof(double?));
                case AlfaValueType.Email:
                    {
                        var emailIsDefined = GetDefinedExpression(rowVal);
                        var emailDatum = GetDatumAccessExpression(rowVal, typeof(AlfaEmailValue));
                        var emailToLower = WrapToLower(emailDatum);
                        var emailEmptyString = Expression.Constant(string.Empty);
                        return Expression.Condition(emailIsDefined, emailToLower, emailEmptyString);
                    }
                case AlfaValueType.String:
                case AlfaValueType.Text:
                case AlfaValueType.AE:
                case AlfaValueType.ExecuteResult:
                case AlfaValueType.Enum:
                case AlfaValueType.Location:
                    {
                        // These types are all rendered through ToTranslatedString, so filters on
                        // them compare against the translated text rather than a stored code.
                        var aeIsDefined = GetDefinedExpression(rowVal);
                        var aeToStringCall = WrapToLower(Expression.Call(rowVal, _alfaValueToTranslatedStringMethodInfo.Value));
                        var aeEmptyString = Expression.Constant(string.Empty);
                        return Expression.Condition(aeIsDefined, aeToStringCall, aeEmptyString);
                    }
                case AlfaValueType.ReferenceArray:
                    {
                        var refArrDefinedExpr = GetDefinedExpression(rowVal);
                        var refArrDatumExpr = GetDatumAccessExpression(rowVal, typeof(AlfaRefCValue));
                        // The model source is embedded as a constant, so the compiled accessor
                        // stays bound to the model captured by this instance.
                        var refArrAsRefImageAccExpr = Expression.Call(Expression.Constant(_ms), _getRefImageArrayMethodInfo.Value, refArrDatumExpr, Expression.Constant(" "));
                        var refArrImAsStringCallExpr = Expression.Call(_getObjectImagesAsStringMethodInfo.Value, refArrAsRefImageAccExpr);
                        var refArrConvToLower = WrapToLower(refArrImAsStringCallExpr);
                        var refArrEmptyStringValue = Expression.Constant(string.Empty);
                        return Expression.Condition(refArrDefinedExpr, refArrConvToLower, refArrEmptyStringValue);
                    }
                case AlfaValueType.StringArray:
                    {
                        var strArrDefinedExpr = GetDefinedExpression(rowVal);
                        var strArrDatum = GetDatumAccessExpression(rowVal, typeof(AlfaStrCValue));
                        var strArrToTextExpr = Expression.Call(strArrDatum, _alfaStrArrayToTextMethodInfo.Value);
                        var strArrStrLowerExpr = WrapToLower(strArrToTextExpr);
                        var strArrEmptyStringValue = Expression.Constant(string.Empty);
                        return Expression.Condition(strArrDefinedExpr, strArrStrLowerExpr, strArrEmptyStringValue);
                    }
                case AlfaValueType.Reference:
                    {
                        var refDefinedExpr = GetDefinedExpression(rowVal);
                        var refDatumExpr = GetDatumAccessExpression(rowVal, typeof(AlfaRefValue));
                        var refRefImageAccExpr = Expression.Call(Expression.Constant(_ms), _getRefImageMethodInfo.Value, refDatumExpr);
                        var refImgExpr = WrapToLower(Expression.Property(refRefImageAccExpr, "Image"));
                        var refEmptyStringValue = Expression.Constant(string.Empty);
                        return Expression.Condition(refDefinedExpr, refImgExpr, refEmptyStringValue);
                    }
                case AlfaValueType.File:
                    {
                        var fileDefinedExpr = GetDefinedExpression(rowVal);
                        var fileValAsFileValueExpr = GetDatumAccessExpression(rowVal, typeof(AlfaRefImageValue));
                        var fileRefImage = WrapToLower(Expression.Property(fileValAsFileValueExpr, "Image"));
                        var fileEmptyStringValue = Expression.Constant(string.Empty);
                        return Expression.Condition(fileDefinedExpr, fileRefImage, fileEmptyStringValue);
                    }
                case AlfaValueType.RefImageArray:
                    {
                        var fileArrDefinedExpr = GetDefinedExpression(rowVal);
                        var fileArrDatumExpr = GetDatumAccessExpression(rowVal, typeof(AlfaRefImageArrayValue));
                        var fileArrImgAsStringCallExpr = Expression.Call(_getObjectImagesAsStringMethodInfo.Value, fileArrDatumExpr);
                        var refArrConvToLower = WrapToLower(fileArrImgAsStringCallExpr);
                        var refArrEmptyStringValue = Expression.Constant(string.Empty);
                        return Expression.Condition(fileArrDefinedExpr, refArrConvToLower, refArrEmptyStringValue);
                    }
                default:
                    // Unsupported column types fail while the expression is being built, before
                    // any row is read.
                    throw new AlfaDataShapingException(string.Format("Expression compiler is not impmemented for '{0}'", valType));
            }
        }

        Expression GetNotNullOrEmptyExpression(Expression target)
        {
            return Expression.Not(Expression.Call(_stringIsNullOrEmptyMethodInfo.Value, target));
        }

        Expression GetDefinedExpression(Expression target)
        {
            return Expression.Call(target, _alfaValueDefinedMethodInfo.Value);
        }


        /// <summary>
        /// Produces target.Values[valIndex] through the AlfaValArray indexer. The index is baked in
        /// as a constant.
        /// </summary>
        Expression GetRowValueAccessorExpr(Expression target, int valIndex)
        {
            return Expression.Property(Expression.Property(target, "Values"), _alfaValuesArrayIndexerPropertyInfo.Value, Expression.Constant(valIndex));
        }

        Expression GetDatumAccessExpression(Expression target, Type type)
        {
            // Only the Datum property declared on the requested type itself is taken, so a Datum
            // inherited from a base type is not picked instead.
            var propInfo = type.GetProperties().First(pi => pi.Name == "Datum" && pi.DeclaringType == type);
            // The Convert is a cast: if a cell holds a different value class, an invalid cast is
            // raised at evaluation time.
            return Expression.Property(Expression.Convert(target, type), propInfo);
        }

        /// <summary>
        /// Yields Defined ? (T?)Datum : null. For AlfaIntValue with int?, a defined 5 gives 5, and
        /// an undefined cell gives null. Both branches must share the nullable type, which is why
        /// Datum is converted and the null constant is typed.
        /// </summary>
        Expression GetDatumAccessExpressionWithNullableWrapper(Expression target, Type alfaValueType, Type nullableType)
        {
            // GetGenericTypeDefinition itself throws for a non-generic type, so this check only
            // separates out other generic types.
            if(nullableType.GetGenericTypeDefinition() != typeof(Nullable<>))
                throw new ArgumentException("target type is not nullable");
            var definedExpr = GetDefinedExpression(target);
            var datumExpr = Expression.Convert(GetDatumAccessExpression(target, alfaValueType), nullableType);
            var nullExpr = Expression.Constant(null, nullableType);
            return Expression.Condition(definedExpr, datumExpr, nullExpr);
        }

        /// <summary>
        /// Whether to lowercase is decided while the expression is built, so when lowercasing is
        /// off no ToLower call appears in the tree.
        /// </summary>
        Expression WrapToLower(Expression source)
        {
            return _bStringToLower ? Expression.Call(source, _toLowerMethodInfo.Value) : source;
        }

        Expression GetObjectImageExpression(Expression target)
        {
            var referenceExpr = Expression.Property(target, "Reference");
            var refNullOrEmptyCallExpr = Expression.Call(_alfaReferenceNulOrEmptyMethodInfo.Value, referenceExpr);
            var refImagePropExpr = Expression.Property(Expression.Call(Expression.Constant(_ms), _getRefImageMethodInfo.Value, referenceExpr), "Image");
            // Lowercasing wraps the whole conditional; the empty-string branch is unaffected
            // because "" lowercases to "".
            return WrapToLower(Expression.Condition(refNullOrEmptyCallExpr, Expression.Constant(string.Empty), refImagePropExpr));
        }
    }
}
