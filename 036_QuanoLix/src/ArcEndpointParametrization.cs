/*
 * Holds one elliptical arc as endpoint data: the start and end points, radii rx and ry, angle fi,
 * and the integer flags fa and fs.
 */
using System.Text.Json;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;


namespace QuanoLix {
  // Класс, описывающий параметризацию эллипса через параметры конечных точек
  internal class ArcEndpointParametrization {

    internal double x1, y1, x2, y2, rx, ry, fi;
    internal int fa, fs;

    internal ArcEndpointParametrization() {} // конструктор без параметров

    /// <summary>
    /// Copies each argument into its matching field without any checks, so zero or negative radii
    /// and any flag values are kept as given.
    /// </summary>
    internal ArcEndpointParametrization(double aX1, double aY1, double aX2, double aY2,
        double aRx, double aRy, double aFi, int aFa, int aFs) : 
                                       base() { // конструктор с 9 параметрами

      x1 = aX1;
      y1 = aY1;
      x2 = aX2;
      y2 = aY2;
      rx = aRx;
      ry = aRy;
      fi = aFi;
      fa = aFa;
      fs = aFs;
    }
  }
}
