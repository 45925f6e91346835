using System.Text.Json;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;


namespace QuanoLix {
  // Класс, описывающий параметризацию эллипса через параметры центра
  internal class ArcCenterParametrization {

    internal double cx, cy, rx, ry, fi, teta, dteta;

    /// <summary>
    /// All seven fields stay 0.0 until assigned.
    /// </summary>
    internal ArcCenterParametrization() {} // конструктор без параметров

    /// <summary>
    /// Values are stored exactly as given; radii and angles are not range-checked or normalized.
    /// </summary>
    internal ArcCenterParametrization(double aCx, double aCy,
        double aRx, double aRy, double aFi, double aTeta, double aDteta) : 
                            base() { // конструктор с 7 параметрами

      cx = aCx;
      cy = aCy;
      rx = aRx;
      ry = aRy;
      fi = aFi;
      teta = aTeta;
      dteta = aDteta;
    }
  }
}
