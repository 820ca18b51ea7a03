// Talvinosolvers: the native half of SparseSolver, a symmetric sparse matrix of which the upper
// triangle is stored, so (i, j) and (j, i) name one entry.
#include <algorithm>
#include <map>
#include <vector>

extern "C" void pardiso(void* pt, const int* maxfct, const int* mnum, const int* mtype, const int* phase,
                        const int* n, const void* a, const int* ia, const int* ja, int* perm, const int* nrhs,
                        int* iparm, const int* msglvl, void* b, void* x, int* error);

// Fits in the 80 bytes that struct_sparse_matrixsym.cs gives it.
struct C_sparse_matrixsym
{
    unsigned n;
    // rows[i] holds the entries (i, j) with j >= i, by column.
    std::vector<std::map<unsigned, double>> rows;
    // Compressed upper-triangle rows as pardiso reads them, 1-based; set by C_build_while_mapping.
    std::vector<int> ia, ja;
};

extern "C" {

C_sparse_matrixsym* sparse_M_New()
{
    return new C_sparse_matrixsym();
}

void sparse_M_Delete(C_sparse_matrixsym* pspm)
{
    delete pspm;
}

void C_build_while_mapping(C_sparse_matrixsym* pspm)
{
    pspm->ia.assign(1, 1);
    pspm->ja.clear();
    for (unsigned i = 0; i < pspm->n; i++)
    {
        // pardiso wants every diagonal entry in the structure of a symmetric matrix.
        pspm->rows[i][i];
        for (auto& e : pspm->rows[i])
            pspm->ja.push_back((int)e.first + 1);
        pspm->ia.push_back((int)pspm->ja.size() + 1);
    }
}

void C_initialize(C_sparse_matrixsym* pspm, unsigned n)
{
    pspm->n = n;
    pspm->rows.assign(n, std::map<unsigned, double>());
    C_build_while_mapping(pspm);
}

// Adds the entry when it is missing; null outside the n x n range.
double* Get_Pointer_To_Value(C_sparse_matrixsym* pspm, unsigned row, unsigned col)
{
    if (row >= pspm->n || col >= pspm->n)
        return nullptr;
    return &pspm->rows[std::min(row, col)][std::max(row, col)];
}

// Never adds an entry: null when it is missing.
double* get_ptr_to_val(C_sparse_matrixsym* pspm, unsigned row, unsigned col)
{
    if (row >= pspm->n || col >= pspm->n)
        return nullptr;
    auto& r = pspm->rows[std::min(row, col)];
    auto it = r.find(std::max(row, col));
    return it == r.end() ? nullptr : &it->second;
}

double C_getvalue(C_sparse_matrixsym* pspm, unsigned row, unsigned col)
{
    double* p = get_ptr_to_val(pspm, row, col);
    return p == nullptr ? 0 : *p;
}

// y = A x
void C_multiply(C_sparse_matrixsym* pspm, const double* x, double* y)
{
    std::fill(y, y + pspm->n, 0.0);
    for (unsigned i = 0; i < pspm->n; i++)
        for (auto& e : pspm->rows[i])
        {
            y[i] += e.second * x[e.first];
            if (e.first != i)
                y[e.first] += e.second * x[i];
        }
}

// Solves A x = b with pardiso (real symmetric indefinite), over the structure of the last
// C_build_while_mapping and the values as they stand now. Returns pardiso's error; *memory gets
// its peak memory in KB.
int C_pardiso_solve(C_sparse_matrixsym* pspm, double* b, double* x, int msglvl, int* memory)
{
    void* pt[64] = {};
    int iparm[64] = {};
    int maxfct = 1, mnum = 1, mtype = -2, nrhs = 1, error = 0, n = (int)pspm->n;
    std::vector<double> a;
    for (int i = 0; i < n; i++)
        for (int k = pspm->ia[i] - 1; k < pspm->ia[i + 1] - 1; k++)
            a.push_back(C_getvalue(pspm, i, pspm->ja[k] - 1));

    int phase = 13;
    pardiso(pt, &maxfct, &mnum, &mtype, &phase, &n, a.data(), pspm->ia.data(), pspm->ja.data(), nullptr,
            &nrhs, iparm, &msglvl, b, x, &error);
    *memory = std::max(iparm[14], iparm[15] + iparm[16]);

    phase = -1;
    int release = 0;
    pardiso(pt, &maxfct, &mnum, &mtype, &phase, &n, a.data(), pspm->ia.data(), pspm->ja.data(), nullptr,
            &nrhs, iparm, &msglvl, b, x, &release);
    return error;
}

}
