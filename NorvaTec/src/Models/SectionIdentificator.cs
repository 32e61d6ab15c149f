/*
 * Names the side menu sections that each Section's Id holds.
 */
namespace NorvaTec.Models
{
    /// <summary>
    /// The sections of the side menu.
    /// </summary>
    public enum SectionIdentificator
    {
        /// <summary>
        /// NONE is the first member and so has the value 0. A Section whose Id is never set reads
        /// as NONE. Reordering these members changes every number stored for them.
        /// </summary>
        NONE,
        INICI,
        EL_MEU_ESPAI,
        CITES,
        PACIENTS,
        LA_MEVA_SALUT,
        ZENRATO_ESCOLTA,
        TRIA_MENU,
        SALA_ESPERA_PUBLICA,
        SALA_ESPERA_PRIVADA,
        SALA_ESPERA_URGENCIES,
        CONFIRMAR_CITA,
        LLISTA_ESPERA,
        PACIENT_URGENCIES,
        PACIENT_INGRESSAT,
        URGENCIES,
        CENTRES,
        GRUPS_DE_PACIENTS,
        COLLABORA,
        NOTICIES,
        CONTACTE,
        ENQUESTES,
        NOTIFICACIONS,
        LOGOUT
    }
}
