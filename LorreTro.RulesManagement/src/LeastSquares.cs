using System;

namespace LorreTro.RulesManagement
{
  /// <summary>
  /// Делает: линейное приближение данных
  /// Концепция: Метод наименьших квадратов, решение системы линейных уравнений для 2-х неизвестных.
  /// </summary>
  class LeastSquares
  {
    /* Machine constants, используется для эталонов проверки при вычислениях */
    const double MachineEpsilon = 0.0000000000000005;

    /* Функция решает систему линейных уравнений. */
    internal static void ResolveLinearSystem(ref double a, ref double b, double sx2,
        double sx, double sw, double sxy, double sy)
    {
      double resA = 0;
      double resB = 0;
      double u = 0;
      double v = 0;
      double denominator = 0;
      double angle = 0;
      double c = 0;
      double s = 0;

      /* 1 step */
      angle = Math.Atan2(2 * sx, sx2 - sw) / 2;
      c = Math.Cos(angle);
      s = Math.Sin(angle);
      u = Sqr(c) * sw + Sqr(s) * sx2 - 2 * s * c * sx;
      v = Sqr(s) * sw + Sqr(c) * sx2 + 2 * s * c * sx;
      /* Услвоие достаточности */
      denominator = Math.Abs(u) > Math.Abs(v) ? Math.Abs(u) : Math.Abs(v);
      /* Решение */
      resA = c * sy - s * sxy;
      resB = s * sy + c * sxy;
      /* Условие достаточности */
      resA = Math.Abs(u) > denominator * LeastSquares.MachineEpsilon * 1000 ? resA / u : 0;
      resB = Math.Abs(v) > denominator * LeastSquares.MachineEpsilon * 1000 ? resB / v : 0;
      /* Преобразование осей */
      a = c * resA + s * resB;
      b = -(s * resA) + c * resB;
    }

    private static double Sqr(double X)
    {
      return X * X;
    }
  }
}
