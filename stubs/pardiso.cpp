// Stand-in for Intel MKL's pardiso, which is not to be had here. It has MKL's signature and only
// the phases Talvinosolvers calls: 13 (analysis, factorization and solve in one) and -1 (release).
// It copies the 1-based upper-triangle rows into a dense matrix and hands it on to LAPACK's dsysv
// (symmetric indefinite, Bunch-Kaufman), so nothing is held between calls.
#include <cstdio>
#include <vector>
#include <lapack.h>

extern "C" void pardiso(void* pt, const int* maxfct, const int* mnum, const int* mtype, const int* phase,
                        const int* n, const void* a, const int* ia, const int* ja, int* perm, const int* nrhs,
                        int* iparm, const int* msglvl, void* b, void* x, int* error)
{
    *error = 0;
    if (*phase != 13)
        return;

    int size = *n, nnz = ia[size] - 1, info = 0, lwork = -1;
    const double* values = (const double*)a;
    std::vector<double> dense((size_t)size * size), work(1);
    std::vector<int> ipiv(size);
    for (int i = 0; i < size; i++)
        for (int k = ia[i] - 1; k < ia[i + 1] - 1; k++)
            dense[(size_t)i * size + ja[k] - 1] = dense[(size_t)(ja[k] - 1) * size + i] = values[k];

    double* sol = (double*)x;
    for (int i = 0; i < size * *nrhs; i++)
        sol[i] = ((double*)b)[i];

    LAPACK_dsysv("U", &size, nrhs, dense.data(), &size, ipiv.data(), sol, &size, work.data(), &lwork, &info);
    lwork = (int)work[0];
    work.resize(lwork);
    LAPACK_dsysv("U", &size, nrhs, dense.data(), &size, ipiv.data(), sol, &size, work.data(), &lwork, &info);
    // info > 0: a zero pivot on the diagonal of the factor.
    if (info > 0)
        *error = -4;

    // Memory in KB as MKL reports it: 14 and 15 for the analysis, 16 for factorization and solve.
    iparm[14] = iparm[15] = (int)(((size + 1 + nnz) * sizeof(int) + 1023) / 1024);
    iparm[16] = (int)(((dense.size() + work.size()) * sizeof(double) + ipiv.size() * sizeof(int) + 1023) / 1024);
    if (*msglvl == 1)
        printf("pardiso (stand-in, dense dsysv): n = %d, non-zeros = %d, memory = %d KB, error = %d\n", size, nnz,
               iparm[15] + iparm[16], *error);
    fflush(stdout);
}
